/*
 * Tests each of the seven checks on its own small drawing. Every test builds a fresh Database
 * through the Drawing helper and adds what the check should find, along with near misses that must
 * stay silent. It then compares the findings of one category, written as severity, layout and
 * message joined by bars, where an empty layout marks a finding about the whole drawing. The last
 * test runs CheckRunner over all checks and compares the order of severity, layout and category.
 * HostApplicationServices.Current is one shared instance, so the test that adds a support folder
 * removes it again in a finally block.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Checks;
using Xunit;

namespace PrePlotCheck.Tests
{
    public class CheckTests
    {
        [Fact]
        public void Xrefs_report_missing_unloaded_and_absolute_paths()
        {
            Database db = Drawing.New();
            // The returned path is a full one, and the expected Info message quotes it for Site.
            string site = Drawing.FileBeside(db, "site.dwg");
            // near.dwg exists beside the drawing, so Near resolves through its relative path and
            // gives no finding.
            Drawing.FileBeside(db, "near.dwg");
            var blocks = Drawing.Open<BlockTable>(db.BlockTableId);
            // No file is made for missing.dwg, so Missing gives the Error.
            blocks.Add(new BlockTableRecord { Name = "Missing", PathName = "missing.dwg" });
            // Off is unloaded, which gives a Warning even though its file was never made.
            blocks.Add(new BlockTableRecord { Name = "Off", PathName = "off.dwg", IsUnloaded = true });
            // Site resolves, but through an absolute path, which gives only an Info.
            blocks.Add(new BlockTableRecord { Name = "Site", PathName = site });
            blocks.Add(new BlockTableRecord { Name = "Near", PathName = "near.dwg" });

            Assert.Equal(new[]
            {
                "Error||Xref 'Missing' not found: missing.dwg",
                "Warning||Xref 'Off' is unloaded and will not appear in the PDF: off.dwg",
                "Info||Xref 'Site' uses an absolute path and will break on another machine: " + site
            }, Drawing.Check(db, "Xrefs"));
        }

        [Fact]
        public void Images_report_raster_images_and_pdf_underlays_not_found()
        {
            Database db = Drawing.New();
            Drawing.FileBeside(db, "found.png");
            Drawing.FileBeside(db, "plan.pdf");
            DBDictionary images = Drawing.Named(db, "ACAD_IMAGE_DICT");
            // logo.png is never made, so Logo is reported.
            images.SetAt("Logo", new RasterImageDef { SourceFileName = "logo.png" });
            images.SetAt("Found", new RasterImageDef { SourceFileName = "found.png" });
            // The saved path is gone, but the active path points at a file that was made, so Moved
            // gives no finding.
            images.SetAt("Moved", new RasterImageDef { SourceFileName = "old/moved.png", ActiveFileName = Drawing.FileBeside(db, "new/moved.png") });
            DBDictionary pdfs = Drawing.Named(db, "ACAD_PDFDEFINITIONS");
            pdfs.SetAt("Details", new UnderlayDefinition { SourceFileName = "details.pdf" });
            // plan.pdf exists beside the drawing, so among the underlays only Details is reported.
            pdfs.SetAt("Plan", new UnderlayDefinition { SourceFileName = "plan.pdf" });

            Assert.Equal(new[]
            {
                "Error||Image 'Logo' not found: logo.png",
                "Error||PDF underlay 'Details' not found: details.pdf"
            }, Drawing.Check(db, "Images"));
        }

        [Fact]
        public void Fonts_report_missing_shx_and_truetype_files_but_not_those_in_a_support_folder()
        {
            Database db = Drawing.New();
            // found.shx is made only in the support subfolder, so it can be found only once that
            // folder is on the search path.
            string support = Path.GetDirectoryName(Drawing.FileBeside(db, "support/found.shx"));
            Drawing.FileBeside(db, "support/tahoma.ttf");
            var styles = Drawing.Open<TextStyleTable>(db.TextStyleTableId);
            styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "romans.shx" });
            // The main font is found here, so the finding names the missing big font instead.
            styles.Add(new TextStyleTableRecord { Name = "Asian", FileName = "found.shx", BigFontFileName = "big.shx" });
            styles.Add(new TextStyleTableRecord { Name = "Notes", FileName = "arial.ttf", Font = new FontDescriptor("Arial") });
            // tahoma.ttf is in the support folder, so Titles gives no finding.
            styles.Add(new TextStyleTableRecord { Name = "Titles", FileName = "tahoma.ttf" });

            // The folder is added only for these asserts and removed in finally, even when an
            // assert fails, so that other tests using the shared instance do not search it.
            HostApplicationServices.Current.SupportFolders.Add(support);
            try
            {
                Assert.Equal(new[]
                {
                    "Warning||Text style 'Standard' uses font 'romans.shx', which cannot be found.",
                    "Warning||Text style 'Asian' uses font 'big.shx', which cannot be found.",
                    "Warning||Text style 'Notes' uses font 'arial.ttf', which cannot be found."
                }, Drawing.Check(db, "Fonts"));
                // Standard and Asian, the big-font case included, both get the SHX hint, and Notes
                // gets the TrueType hint.
                Assert.Equal(new[] { Hints.FontShx, Hints.FontShx, Hints.FontTrueType },
                    CheckRunner.Run(new Document(db)).Where(i => i.Category == "Fonts").Select(i => i.Hint));
            }
            finally
            {
                HostApplicationServices.Current.SupportFolders.Remove(support);
            }
        }

        [Fact]
        public void Layers_report_objects_that_will_not_plot()
        {
            Database db = Drawing.New();
            var layers = Drawing.Open<LayerTable>(db.LayerTableId);
            layers.Add(new LayerTableRecord { Name = "Hidden", IsPlottable = false });
            layers.Add(new LayerTableRecord { Name = "Shown" });
            BlockTableRecord model = Drawing.Model(db);
            // Layer names that differ only in case all count under 'Hidden', giving 3 objects
            // whose kinds are listed once each: dimension, line.
            model.AppendEntity(new Line { Layer = "Hidden" });
            model.AppendEntity(new Line { Layer = "HIDDEN" });
            model.AppendEntity(new Dimension { Layer = "hidden" });
            model.AppendEntity(new Line { Layer = "Shown" });
            // This model-space point on Defpoints is not among the expected findings, while the
            // paper-space line on Defpoints is reported even though Defpoints has no layer record.
            model.AppendEntity(new DBPoint { Layer = "Defpoints" });
            BlockTableRecord sheet = Drawing.Sheet(db, "S1");
            sheet.AppendEntity(new Line { Layer = "Defpoints" });
            // A viewport on the non-plotting layer is not among the findings.
            sheet.AppendEntity(new Viewport { Layer = "Hidden" });

            // The same kind of finding is a Warning on a layout and an Info in model space.
            Assert.Equal(new[]
            {
                "Warning|S1|1 object on non-plotting layer 'Defpoints' will not appear in the PDF (line).",
                "Info|Model|3 objects on non-plotting layer 'Hidden' will not appear in the PDF (dimension, line)."
            }, Drawing.Check(db, "Layers"));
        }

        [Fact]
        public void Dimensions_report_hand_typed_numbers_per_space()
        {
            Database db = Drawing.New();
            BlockTableRecord model = Drawing.Model(db);
            // Null and text holding <> keep the measured value; the assertion expects three of
            // these six dimensions to count as hand-typed, with 12.5 named once among the examples
            // and the long text cut short.
            foreach (string text in new[] { "12.5", " 12.5", "<> TYP", null, "TYP", "Approximately 1200 mm to the grid" })
            {
                model.AppendEntity(new Dimension { DimensionText = text });
            }
            // A paper-space dimension is counted under its own layout, with the singular wording.
            Drawing.Sheet(db, "S1").AppendEntity(new Dimension { DimensionText = "5" });

            Assert.Equal(new[]
            {
                "Warning|Model|3 dimensions have hand-typed text (e.g. [12.5], [Approximately 1200 mm to...]). The number will not update if the geometry changes.",
                "Warning|S1|1 dimension has hand-typed text (e.g. [5]). The number will not update if the geometry changes."
            }, Drawing.Check(db, "Dimensions"));
        }

        [Fact]
        public void Layouts_report_a_drawing_without_sheets_and_sheets_without_a_drawing_viewport()
        {
            // A new drawing has only the Model layout, which gives this Info with no layout name.
            Assert.Equal(new[] { "Info||The drawing has no paper space layouts." }, Drawing.Check(Drawing.New(), "Layouts"));

            Database db = Drawing.New();
            Drawing.Sheet(db, "Empty");
            Drawing.Sheet(db, "Frame").AppendEntity(new Line());
            // A layout with a viewport that is on gives no finding.
            Drawing.Sheet(db, "Plan").AppendEntity(new Viewport { On = true });

            Assert.Equal(new[]
            {
                "Info|Empty|Layout is empty.",
                "Info|Frame|Layout has no viewports. It prints only what is drawn directly in paper space (frame, title block, images)."
            }, Drawing.Check(db, "Layouts"));
        }

        [Fact]
        public void Title_block_reports_placeholders_empty_and_shared_numbers_and_missing_number_attributes()
        {
            Database db = Drawing.New();
            // The empty TITLE gives a Warning, and the number A-01 is shared with A2.
            Drawing.TitleBlock(Drawing.Sheet(db, "A1"), "SHEET_NUMBER", "A-01", "TITLE", "");
            // The expected duplicate requires ' a-01 ' to match A-01 despite case and spaces, and
            // Sheet No to count as a number tag; ??? counts as a placeholder.
            Drawing.TitleBlock(Drawing.Sheet(db, "A2"), "Sheet No", " a-01 ", "Drawn", "???");
            // An empty number attribute gives its own Warning and joins no duplicate.
            Drawing.TitleBlock(Drawing.Sheet(db, "A3"), "DWG-NO", "");
            // Because other layouts carry number tags, a layout without one gets a Warning.
            Drawing.TitleBlock(Drawing.Sheet(db, "A4"), "REVISION", "TBD");
            // Two number tags with the same value on one layout do not count as a shared number.
            Drawing.TitleBlock(Drawing.Sheet(db, "A5"), "SHEETNO", "B-01", "DWGNO", "B-01");

            Assert.Equal(new[]
            {
                "Error|A1|Sheet number 'A-01' is used on several layouts: A1, A2.",
                "Error|A2|Sheet number 'A-01' is used on several layouts: A1, A2.",
                "Warning|A1|Sheet title is empty.",
                "Warning|A2|Attribute Drawn contains a placeholder value '???'.",
                "Warning|A3|Sheet number is empty.",
                "Warning|A4|Attribute REVISION contains a placeholder value 'TBD'.",
                "Warning|A4|No sheet number attribute found on this layout."
            }, Drawing.Check(db, "Title block"));

            // When no layout has a number attribute, a single whole-drawing Info replaces the
            // per-layout Warnings.
            Database plain = Drawing.New();
            Drawing.TitleBlock(Drawing.Sheet(plain, "S"), "TITLE", "Plan");
            Assert.Equal(new[]
            {
                "Info||No sheet number attribute recognised (looked for tags like SHEET_NUMBER, SHEETNO, DWG_NO). Duplicate-number check skipped."
            }, Drawing.Check(plain, "Title block"));
        }

        [Fact]
        public void Runner_sorts_by_severity_then_whole_drawing_model_and_tabs_and_keeps_a_failing_check_as_info()
        {
            Database db = Drawing.New();
            // An xref with no file gives the only Error.
            Drawing.Open<BlockTable>(db.BlockTableId).Add(new BlockTableRecord { Name = "Gone", PathName = "gone.dwg" });
            var styles = Drawing.Open<TextStyleTable>(db.TextStyleTableId);
            styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "romans.shx" });
            // A record of the wrong kind makes the font check throw after its first finding.
            styles.Add(new LayerTableRecord { Name = "Stray" });
            // Each space holds one hand-typed dimension, so the Warnings show the order of the
            // spaces.
            Drawing.Model(db).AppendEntity(new Dimension { DimensionText = "2" });
            Drawing.Sheet(db, "B").AppendEntity(new Dimension { DimensionText = "1" });
            // A is made after B, and B's tab order is then raised to 9, so tab order, not creation
            // order, puts A ahead of B.
            Drawing.Sheet(db, "A").AppendEntity(new Dimension { DimensionText = "1" });
            ((Layout)Drawing.Open<DBDictionary>(db.LayoutDictionaryId).GetAt("B").GetObject(OpenMode.ForWrite)).TabOrder = 9;

            var issues = CheckRunner.Run(new Document(db));

            // Within each severity, whole-drawing findings come first, then Model, then the
            // layouts by tab. The font check that threw still keeps its first finding as a Warning
            // and adds an Info.
            Assert.Equal(new[]
            {
                "Error||Xrefs", "Warning||Fonts", "Warning|Model|Dimensions", "Warning|A|Dimensions", "Warning|B|Dimensions",
                "Info||Fonts", "Info||Title block", "Info|A|Layouts", "Info|B|Layouts"
            }, issues.Select(i => i.Severity + "|" + i.Layout + "|" + i.Category));
            // Index 5 is the Info added for the font check that threw.
            Assert.StartsWith("Check could not be completed: ", issues[5].Message);
        }
    }
}
