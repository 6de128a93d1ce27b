/*
 * Builds a drawing in memory, makes it the active document, loads the PrePlotCheck assembly
 * through ExtensionLoader, then sends each command-line argument to the document as a typed
 * command, in the order given. BuildDrawing fills the tables, dictionaries and spaces, and Sheet
 * adds each paper layout with its viewports and a title block. When a command leaves a form open,
 * the WinForms message loop keeps the process alive until that form closes.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Forms = System.Windows.Forms;

namespace PrePlotCheck.Example
{
    /// <summary>
    /// Does the host's part: opens a drawing held in memory, loads the plug-in and sends each
    /// command named on the command line, e.g. PREPLOTCHECK PREPLOTDIAG.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var doc = new Document(BuildDrawing());
            // The drawing becomes the active document before the plug-in is loaded and before any
            // command is sent.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;
            ExtensionLoader.Load(Assembly.Load("PrePlotCheck"));

            foreach (string command in args)
            {
                // The trailing newline ends the command, as Enter does at the command line.
                doc.SendStringToExecute(command + "\n", true, false, true);
            }

            // The message loop runs for as long as the report window is open.
            if (Forms.Application.OpenForms.Count > 0)
            {
                // Run returns only when this first form closes.
                Forms.Application.Run(Forms.Application.OpenForms[0]);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// A drawing with something for each of the seven checks to find.
        /// </summary>
        private static Database BuildDrawing()
        {
            // A full path gives the drawing a folder, the working directory. The host's file
            // search tries that folder first for the relative xref, image, underlay and font names
            // below, and the drawing file itself need not exist.
            var db = new Database { Filename = Path.GetFullPath("Plan.dwg") };

            var blocks = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite);
            // The path is relative, so Site counts as found only if xref/Site.dwg, or Site.dwg,
            // exists in the drawing's folder or a support folder.
            blocks.Add(new BlockTableRecord { Name = "Site", PathName = "xref/Site.dwg" });
            // An unloaded xref is never searched for, so its status stays Unloaded whether the
            // file exists or not.
            blocks.Add(new BlockTableRecord { Name = "Survey", PathName = "xref/Survey.dwg", IsUnloaded = true });

            var nod = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);
            var images = new DBDictionary();
            // Image definitions are looked up through this key of the named objects dictionary, so
            // the sub-dictionary must be registered there; the PDF definitions use their own key
            // below.
            nod.SetAt("ACAD_IMAGE_DICT", images);
            images.SetAt("Logo", new RasterImageDef { SourceFileName = "images/logo.png" });
            var pdfs = new DBDictionary();
            nod.SetAt("ACAD_PDFDEFINITIONS", pdfs);
            pdfs.SetAt("Details", new UnderlayDefinition { SourceFileName = "details.pdf" });

            var styles = (TextStyleTable)db.TextStyleTableId.GetObject(OpenMode.ForWrite);
            styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "romans.shx", BigFontFileName = "gbcbig.shx" });
            styles.Add(new TextStyleTableRecord { Name = "Notes", FileName = "arial.ttf", Font = new FontDescriptor("Arial") });

            var layers = (LayerTable)db.LayerTableId.GetObject(OpenMode.ForWrite);
            // Only Hidden is added as a layer record, marked not to plot; Defpoints is used below
            // by name alone.
            layers.Add(new LayerTableRecord { Name = "Hidden", IsPlottable = false });

            var model = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(db).GetObject(OpenMode.ForWrite);
            model.AppendEntity(new Line { Layer = "Hidden" });
            model.AppendEntity(new Line { Layer = "Defpoints" });
            model.AppendEntity(new DBPoint { Layer = "Defpoints" });
            // A number typed in place of the measured value; the next dimension keeps the measured
            // value through <> and adds text to it.
            model.AppendEntity(new Dimension { DimensionText = "12.50" });
            model.AppendEntity(new Dimension { DimensionText = "<> TYP." });

            // A-101 has a drawing viewport, a number, a title and one dimension in paper space.
            BlockTableRecord first = Sheet(db, "A-101", true, "A-101", "Ground floor");
            first.AppendEntity(new Dimension { DimensionText = "3 000" });
            // A-102 repeats A-101's number, has an empty title and only the sheet-sized viewport.
            Sheet(db, "A-102", false, "A-101", string.Empty);
            // A null number leaves Notes with no number attribute at all, and its title is a
            // placeholder.
            Sheet(db, "Notes", true, null, "TBD");
            return db;
        }

        /// <summary>
        /// A paper layout with its paper space viewport, a drawing viewport when asked, and a title
        /// block holding a sheet number (when not null) and a title.
        /// </summary>
        private static BlockTableRecord Sheet(Database db, string name, bool drawingViewport, string number, string title)
        {
            var space = (BlockTableRecord)db.CreateLayout(name).BlockTableRecordId.GetObject(OpenMode.ForWrite);
            // Added first and on, this sheet-sized viewport gets Number 1 in its layout; a drawing
            // viewport added next gets 2.
            space.AppendEntity(new Viewport { On = true, Width = 420, Height = 297, CustomScale = 1 });
            if (drawingViewport)
            {
                space.AppendEntity(new Viewport { On = true, Width = 380, Height = 240, CustomScale = 0.01, Locked = true, Layer = "Viewports" });
            }

            var titleBlock = new BlockReference { Layer = "Title" };
            space.AppendEntity(titleBlock);
            // Null omits the number attribute, while an empty string still adds one with empty
            // text.
            if (number != null)
            {
                titleBlock.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "SHEET_NUMBER", TextString = number });
            }
            titleBlock.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "TITLE", TextString = title });
            // The paper space is returned so the caller can add entities to it.
            return space;
        }
    }
}
