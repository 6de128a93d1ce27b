/*
 * Drives the plug-in end to end through the Host helpers, each test inside Host.Run. A test builds
 * a drawing with the Drawing helpers, opens it, then types commands or clicks report buttons. It
 * then checks the captured command-line output, the labels and rows of the single ReportForm,
 * dialogs answered through Host.Answer, and files written to disk. Plan is the shared fixture, and
 * most assertions follow from its counts of one error and two info findings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using PrePlotCheck.Checks;
using PrePlotCheck.UI;
using Xunit;
using Forms = System.Windows.Forms;

namespace PrePlotCheck.Tests
{
    /// <summary>
    /// The plug-in as the host loads it and as a user drives it, under Xvfb.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// An unresolved xref (an error) and an empty sheet S1 (two info).
        /// </summary>
        private static Database Plan(string xrefPath = "gone.dwg")
        {
            // The xref record's PathName is echoed in the error message, so a caller can pass an
            // awkward path to test how it is quoted. The two info findings are the unrecognised
            // sheet-number tag and the empty layout S1.
            Database db = Drawing.New();
            Drawing.Open<BlockTable>(db.BlockTableId).Add(new BlockTableRecord { Name = "Gone", PathName = xrefPath });
            Drawing.Sheet(db, "S1");
            return db;
        }

        [Fact]
        public void Loading_greets_only_an_open_drawing_and_survives_the_ribbon_build()
        {
            Host.Run(() =>
            {
                // With no active document, loading must print nothing; the greeting appears only
                // once a drawing is open.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = null;
                Assert.Equal(string.Empty, Host.Output(() => ExtensionLoader.Load(typeof(Plugin).Assembly)));

                Document doc = Host.Open(Plan());
                Assert.Equal("\nPre-Plot Check loaded. Use the Evdador ribbon tab or type PREPLOTCHECK.",
                    Host.Output(() => ExtensionLoader.Load(typeof(Plugin).Assembly)));

                // The ribbon is built on the next idle tick; without WPF that fails quietly.
                Host.Pump();
                // The command still runs after the idle tick, so a failed ribbon build does not
                // break loading.
                Assert.Contains("Pre-Plot Check: 1 error(s)", Host.Type(doc, "PREPLOTCHECK "));
                Host.Report().Close();
            });
        }

        [Fact]
        public void Ribbon_button_runs_the_command()
        {
            Host.Run(() =>
            {
                Host.Open(Plan());
                // The handler is a nested non-public type, so it is looked up by its nested name
                // and created with nonPublic set to true.
                var handler = (ICommand)Activator.CreateInstance(
                    typeof(Plugin).Assembly.GetType("PrePlotCheck.RibbonBuilder+RunCommandHandler"), true);

                // The trailing space in CommandParameter submits the command, which is why the
                // output starts with the echoed "Command: PREPLOTCHECK" line.
                string output = Host.Output(() => handler.Execute(new RibbonButton { CommandParameter = "PREPLOTCHECK " }));

                Assert.Equal("\nCommand: PREPLOTCHECK\nPre-Plot Check: 1 error(s), 0 warning(s), 2 info.", output);
                Host.Report().Close();
            });
        }

        [Fact]
        public void Preplotcheck_prints_the_summary_and_shows_one_report_window()
        {
            Host.Run(() =>
            {
                string output = Host.Type(Host.Open(Plan()), "PREPLOTCHECK ");

                // EndsWith is used because typed input may be echoed before the summary line.
                Assert.EndsWith("\nPre-Plot Check: 1 error(s), 0 warning(s), 2 info.", output);
                ReportForm form = Host.Report();
                // The top label leaves out the trailing period that the command-line summary has.
                Assert.Equal("Plan.dwg: 1 error(s), 0 warning(s), 2 info", Host.Label(form, Forms.DockStyle.Top));
                Assert.Equal(new[]
                {
                    "Error|Xrefs|Whole drawing|Xref 'Gone' not found: gone.dwg",
                    "Info|Title block|Whole drawing|No sheet number attribute recognised (looked for tags like SHEET_NUMBER, SHEETNO, DWG_NO). Duplicate-number check skipped.",
                    "Info|Layouts|S1|Layout is empty."
                }, Host.Rows(form));
                // Right after a run the first row, the xref error, drives the hint label.
                Assert.Equal("How to fix: " + Hints.XrefMissing, Host.Label(form, Forms.DockStyle.Bottom));
                // Index 2 is the S1 row, whose hint differs from the xref one.
                Host.Select(form, 2);
                Assert.Equal("How to fix: " + Hints.LayoutNoViewport, Host.Label(form, Forms.DockStyle.Bottom));

                // Only info rows: the same window is refreshed and reads ready to plot.
                Host.Type(Host.Open(Drawing.New()), "PREPLOTCHECK ");
                // Running again refreshes the open report window instead of creating a second one.
                Assert.Same(form, Host.Report());
                Assert.Equal("Plan.dwg: no problems found. Ready to plot.", Host.Label(form, Forms.DockStyle.Top));
                Assert.Equal(new[] { "Info|Layouts|Whole drawing|The drawing has no paper space layouts." }, Host.Rows(form));
                Assert.Equal(string.Empty, Host.Label(form, Forms.DockStyle.Bottom));
                form.Close();
            });
        }

        [Fact]
        public void Rerun_checks_the_active_drawing_again()
        {
            Host.Run(() =>
            {
                Database db = Plan();
                Host.Type(Host.Open(db), "PREPLOTCHECK ");
                ReportForm form = Host.Report();
                // Creating gone.dwg beside the drawing lets the xref resolve. The re-run then
                // drops the error and keeps the two info rows.
                Drawing.FileBeside(db, "gone.dwg");

                Host.Click(form, "Re-run");

                Assert.Equal("Plan.dwg: no problems found. Ready to plot.", Host.Label(form, Forms.DockStyle.Top));
                Assert.Equal(2, Host.Rows(form).Count);
                form.Close();
            });
        }

        [Fact]
        public void Go_to_layout_switches_to_the_rows_layout_explains_whole_drawing_rows_and_guards_the_drawing()
        {
            Host.Run(() =>
            {
                Database db = Plan();
                // A second empty sheet adds a fourth row, so the rows are xref, title block, S1
                // and S2 at indices 0 to 3.
                Drawing.Sheet(db, "S2");
                Document doc = Host.Open(db);
                Host.Type(doc, "PREPLOTCHECK ");
                ReportForm form = Host.Report();

                Host.Select(form, 3);
                Host.Click(form, "Go to layout");
                Assert.Equal("S2", LayoutManager.Current.CurrentLayout);

                Host.Select(form, 0);
                Host.Click(form, "Go to layout");
                // Whole-drawing rows get an explanation joined to the hint with CRLF, and the
                // layout stays unchanged.
                Assert.Equal("This finding applies to the whole drawing, so there is no layout to go to.\r\nHow to fix: " + Hints.XrefMissing,
                    Host.Label(form, Forms.DockStyle.Bottom));

                // Another drawing becomes active while the report still lists db's findings. Going
                // to S1 must then raise a message box rather than switch layouts in the wrong
                // drawing.
                Host.Open(Drawing.New());
                string caption = null;
                // The answer is registered before the click that raises the box. It records the
                // caption and dismisses the box so the click returns.
                Host.Answer(box =>
                {
                    caption = box.Text;
                    box.Close();
                });
                Host.Select(form, 2);
                Host.Click(form, "Go to layout");
                Assert.Equal("Pre-Plot Check", caption);
                Host.Open(db);
                // Reopening db shows it still on S2, untouched by the refused jump.
                Assert.Equal("S2", LayoutManager.Current.CurrentLayout);
                form.Close();
            });
        }

        [Fact]
        public void Export_csv_writes_every_row_quoted_with_a_byte_order_mark()
        {
            Host.Run(() =>
            {
                // Embedded double quotes check that CSV fields double them inside quoted values.
                Database db = Plan("say \"a\".dwg");
                Host.Type(Host.Open(db), "PREPLOTCHECK ");
                string path = Path.Combine(Path.GetDirectoryName(db.Filename), "report.csv");
                string suggested = null;
                Host.Answer(dialog =>
                {
                    // The file-name box of the save dialog is found by its suggested .csv text,
                    // then overwritten with the target path.
                    Forms.ComboBox name = Host.Controls(dialog).OfType<Forms.ComboBox>().First(c => c.Text.EndsWith(".csv"));
                    suggested = name.Text;
                    name.Text = path;
                    ((Forms.IButtonControl)dialog.AcceptButton).PerformClick();
                });

                Host.Click(Host.Report(), "Export CSV");

                // The suggested name is PrePlotCheck_ followed by the drawing name without its
                // extension.
                Assert.Equal("PrePlotCheck_Plan.csv", suggested);
                byte[] bytes = File.ReadAllBytes(path);
                // The file starts with the UTF-8 byte order mark EF BB BF.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
                // The header row is bare, while every data field is quoted, including the hint
                // taken from Hints.
                Assert.Equal(new[]
                {
                    "Severity,Check,Layout,Message,How to fix",
                    "\"Error\",\"Xrefs\",\"Whole drawing\",\"Xref 'Gone' not found: say \"\"a\"\".dwg\",\"" + Hints.XrefMissing + "\"",
                    "\"Info\",\"Title block\",\"Whole drawing\",\"No sheet number attribute recognised (looked for tags like SHEET_NUMBER, SHEETNO, DWG_NO). Duplicate-number check skipped.\",\"" + Hints.SheetNumberNotRecognised + "\"",
                    "\"Info\",\"Layouts\",\"S1\",\"Layout is empty.\",\"" + Hints.LayoutNoViewport + "\""
                }, File.ReadAllLines(path, Encoding.UTF8));
                Host.Report().Close();
            });
        }

        [Fact]
        public void Preplotdiag_writes_the_viewport_report_to_the_temp_folder()
        {
            Host.Run(() =>
            {
                Database db = Drawing.New();
                var space = Drawing.Open<BlockTableRecord>(db.CreateLayout("S1").BlockTableRecordId);
                // The viewports are appended in the order paper, line, off, drawing, and the
                // report lists them in that entity order. The on viewports are numbered 1 and 2,
                // the switched-off one reads -1, and the Line is counted as one other entity.
                var paper = new Viewport { On = true, Width = 420, Height = 297, CustomScale = 1 };
                var drawing = new Viewport { On = true, Width = 380, Height = 240, CustomScale = 0.01, Locked = true, Layer = "VP" };
                var off = new Viewport { Visible = false };
                space.AppendEntity(paper);
                space.AppendEntity(new Line());
                space.AppendEntity(off);
                space.AppendEntity(drawing);
                Document doc = Host.Open(db);
                // Setting the layout as lower-case "s1" still reports "Current layout: S1", so the
                // layout name is matched regardless of case.
                LayoutManager.Current.CurrentLayout = "s1";

                string output = Host.Type(doc, "PREPLOTDIAG ");

                // The diagnostics always go to this one fixed file name in the temp folder, and
                // each run overwrites it.
                string path = Path.Combine(Path.GetTempPath(), "PrePlotCheck_diag.txt");
                Assert.Contains("\nDiagnostics saved: " + path, output);
                Assert.Equal(new[]
                {
                    "Pre-Plot Check diagnostics",
                    "Drawing: Plan.dwg",
                    "Current layout: S1",
                    "",
                    "Layout 'S1' (tab 1)",
                    "  viewport handle=" + paper.Handle + " number=1 on=True visible=True size=420x297 scale=1 locked=False layer=0",
                    "  viewport handle=" + off.Handle + " number=-1 on=False visible=False size=0x0 scale=0 locked=False layer=0",
                    "  viewport handle=" + drawing.Handle + " number=2 on=True visible=True size=380x240 scale=0.01 locked=True layer=VP",
                    "  other entities on the layout: 1"
                }, File.ReadAllLines(path));
            });
        }
    }
}
