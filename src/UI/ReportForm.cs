/*
 * Shows check results in a single modeless window that is reused across runs. ShowReport creates
 * the window or rebinds the existing one. Bind stores the drawing and the issue list, fills the
 * summary and grid, and tags each row with its Issue, so selection, navigation and hints read it
 * back from the current row. Re-run checks the active drawing and rebinds, Go to layout switches
 * the drawing to the issue's layout, and Export CSV saves the current list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using PrePlotCheck.Checks;
using PrePlotCheck.Model;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PrePlotCheck.UI
{
    internal class ReportForm : Form
    {
        private const string WholeDrawing = "Whole drawing";
        private const string InfoUrl = "https://tools.example/preplot-check/index.html?utm_source=preplotcheck";

        /// <summary>
        /// One shared window; ShowReport replaces it only after it has been closed and disposed.
        /// </summary>
        private static ReportForm _instance;

        /// <summary>
        /// The drawing the shown issues came from. Go to layout refuses to act unless this is still
        /// the active document, and the CSV file name is built from it.
        /// </summary>
        private Document _doc;
        private readonly DataGridView _grid = new DataGridView();
        private readonly Label _summary = new Label();
        private readonly Label _hint = new Label();
        private List<Issue> _issues = new List<Issue>();

        private ReportForm()
        {
            Text = "Pre-Plot Check";
            Width = 920;
            Height = 520;
            MinimumSize = new Size(640, 320);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;

            _summary.Dock = DockStyle.Top;
            _summary.Height = 36;
            _summary.Padding = new Padding(8, 8, 8, 0);
            _summary.Font = new Font(Font, FontStyle.Bold);

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _grid.MultiSelect = false;
            _grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            _grid.ColumnHeadersHeight = 34;
            _grid.BackgroundColor = SystemColors.Window;
            _grid.Columns.Add("Severity", "Severity");
            _grid.Columns.Add("Category", "Check");
            _grid.Columns.Add("Layout", "Layout");
            _grid.Columns.Add("Message", "Message");
            _grid.Columns[0].Width = 70;
            _grid.Columns[1].Width = 120;
            _grid.Columns[2].Width = 130;
            _grid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Double-click and the Go to layout button share one handler, and moving the selection
            // refreshes the hint from the new current row.
            _grid.CellDoubleClick += (a, b) => GoToSelectedLayout();
            _grid.SelectionChanged += (a, b) => UpdateHint();

            _hint.Dock = DockStyle.Bottom;
            _hint.Height = 52;
            _hint.Padding = new Padding(8, 6, 8, 4);
            _hint.BackColor = SystemColors.ControlLight;
            _hint.ForeColor = SystemColors.ControlText;

            var buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 40;
            buttons.Padding = new Padding(6, 6, 6, 0);
            buttons.Controls.Add(MakeButton("Re-run", (a, b) => Rerun()));
            buttons.Controls.Add(MakeButton("Go to layout", (a, b) => GoToSelectedLayout()));
            buttons.Controls.Add(MakeButton("Export CSV", (a, b) => ExportCsv()));

            var info = new LinkLabel();
            info.Text = "Want to hear about new tools?";
            info.AutoSize = true;
            info.Margin = new Padding(16, 6, 0, 0);
            info.LinkClicked += (a, b) =>
            {
                try
                {
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(InfoUrl) { UseShellExecute = true });
                }
                catch
                {
                }
            };
            buttons.Controls.Add(info);

            Controls.Add(_summary);
            Controls.Add(_hint);
            Controls.Add(buttons);
            Controls.Add(_grid);
            // WinForms docks controls from the back of the z-order forward, so bringing the
            // fill-docked grid to the front makes it lay out last and take only the space the
            // summary, hint and button bar leave.
            _grid.BringToFront();
        }

        private static Button MakeButton(string text, EventHandler onClick)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += onClick;
            return b;
        }

        public static void ShowReport(Document doc, List<Issue> issues)
        {
            // Closing a modeless form disposes it, so a closed window is rebuilt; an open one
            // keeps its position and size and only gets new data.
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new ReportForm();
                _instance.Bind(doc, issues);
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_instance);
            }
            else
            {
                _instance.Bind(doc, issues);
                _instance.Activate();
            }
        }

        private void Bind(Document doc, List<Issue> issues)
        {
            _doc = doc;
            // The list is kept by reference and is what Export CSV writes.
            _issues = issues;

            int errors = issues.Count(i => i.Severity == Severity.Error);
            int warnings = issues.Count(i => i.Severity == Severity.Warning);
            int info = issues.Count - errors - warnings;
            string name = Path.GetFileName(doc.Name);

            // Info items alone still count as ready to plot; only errors and warnings change the
            // summary.
            _summary.Text = errors + warnings == 0
                ? string.Format("{0}: no problems found. Ready to plot.", name)
                : string.Format("{0}: {1} error(s), {2} warning(s), {3} info", name, errors, warnings, info);

            // Clearing first lets a re-run or a second ShowReport replace the rows instead of
            // adding to them.
            _grid.Rows.Clear();
            foreach (Issue issue in issues)
            {
                // Rows are added in list order, so the grid keeps CheckRunner's sort. A null
                // layout is shown as Whole drawing.
                int rowIndex = _grid.Rows.Add(
                    issue.Severity.ToString(),
                    issue.Category,
                    issue.Layout ?? WholeDrawing,
                    issue.Message);
                DataGridViewRow row = _grid.Rows[rowIndex];
                row.Tag = issue;
                if (issue.Severity == Severity.Error)
                {
                    // Errors are tinted rose and warnings yellow; other severities keep the
                    // default row color.
                    row.DefaultCellStyle.BackColor = Color.MistyRose;
                }
                else if (issue.Severity == Severity.Warning)
                {
                    row.DefaultCellStyle.BackColor = Color.LemonChiffon;
                }
            }
            // Called last so the hint matches whichever row is current after the rows were
            // replaced.
            UpdateHint();
        }

        private void UpdateHint()
        {
            // With no current row, or an issue without a hint, the label is cleared rather than
            // keeping the previous text.
            Issue issue = _grid.CurrentRow == null ? null : _grid.CurrentRow.Tag as Issue;
            _hint.Text = issue == null || string.IsNullOrEmpty(issue.Hint)
                ? string.Empty
                : "How to fix: " + issue.Hint;
        }

        private void Rerun()
        {
            // Re-run checks whatever drawing is active now, which may not be the one shown, and
            // the window is then bound to that drawing.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }
            Bind(doc, CheckRunner.Run(doc));
        }

        private void GoToSelectedLayout()
        {
            if (_grid.CurrentRow == null)
            {
                return;
            }

            var issue = _grid.CurrentRow.Tag as Issue;
            if (issue == null)
            {
                return;
            }

            // Whole-drawing issues have a null layout, so the hint label explains why nothing
            // happens and still keeps the fix text below.
            if (string.IsNullOrEmpty(issue.Layout))
            {
                _hint.Text = "This finding applies to the whole drawing, so there is no layout to go to." +
                    (string.IsNullOrEmpty(issue.Hint) ? string.Empty : "\r\nHow to fix: " + issue.Hint);
                return;
            }

            // LayoutManager.Current acts on the active document, so without this check the layout
            // switch would land in a different drawing.
            if (Application.DocumentManager.MdiActiveDocument != _doc)
            {
                MessageBox.Show(
                    this,
                    "Switch back to the checked drawing first, or press Re-run.",
                    "Pre-Plot Check");
                return;
            }

            try
            {
                // The window is modeless, so the document is locked before its current layout is
                // changed; any exception from the switch is shown in a message box.
                using (_doc.LockDocument())
                {
                    LayoutManager.Current.CurrentLayout = issue.Layout;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Pre-Plot Check");
            }
        }

        private void ExportCsv()
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = "CSV (*.csv)|*.csv";
                // The suggested name comes from the drawing, so Plan.dwg gives
                // PrePlotCheck_Plan.csv.
                dialog.FileName = "PrePlotCheck_" + Path.GetFileNameWithoutExtension(_doc.Name) + ".csv";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                var sb = new StringBuilder();
                sb.AppendLine("Severity,Check,Layout,Message,How to fix");
                foreach (Issue issue in _issues)
                {
                    sb.AppendLine(string.Join(",",
                        Csv(issue.Severity.ToString()),
                        Csv(issue.Category),
                        Csv(issue.Layout ?? WholeDrawing),
                        Csv(issue.Message),
                        Csv(issue.Hint ?? string.Empty)));
                }

                try
                {
                    // Writes UTF-8 with a byte order mark in one call; the folder is opened only
                    // after the write succeeds.
                    File.WriteAllText(dialog.FileName, sb.ToString(), new UTF8Encoding(true));
                    ShowInFolder(dialog.FileName);
                }
                catch (Exception ex)
                {
                    // Write errors end here instead of escaping the button's click handler.
                    MessageBox.Show(
                        this,
                        "Could not save the file:\n" + ex.Message + "\n\nTry another folder.",
                        "Pre-Plot Check");
                }
            }
        }

        private static void ShowInFolder(string path)
        {
            try
            {
                // Open Explorer with the file highlighted, so the person sends the
                // actual file rather than the whole folder.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "explorer.exe", "/select,\"" + path + "\"")
                { UseShellExecute = true });
            }
            catch
            {
                // Saving already worked. Do not turn that into an error box.
            }
        }

        /// <summary>
        /// Quotes every field and doubles embedded quotes, so commas and line breaks stay inside
        /// one cell: He said "hi" becomes "He said ""hi""". A null value becomes an empty quoted
        /// field.
        /// </summary>
        private static string Csv(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
