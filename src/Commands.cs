/*
 * Defines two AutoCAD commands that act on the active drawing and do nothing when there is none.
 * PREPLOTCHECK runs every check, prints a count summary on the command line, and shows or
 * refreshes the report window. PREPLOTDIAG writes a viewport dump to a text file and tries to open
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using PrePlotCheck.Checks;
using PrePlotCheck.UI;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PrePlotCheck
{
    public class Commands
    {
        [CommandMethod("PREPLOTCHECK")]
        public void RunPrePlotCheck()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }

            var issues = CheckRunner.Run(doc);

            int errors = issues.Count(i => i.Severity == Model.Severity.Error);
            int warnings = issues.Count(i => i.Severity == Model.Severity.Warning);
            // Info is whatever is neither an error nor a warning, so any other severity is counted
            // there.
            doc.Editor.WriteMessage(
                "\nPre-Plot Check: {0} error(s), {1} warning(s), {2} info.",
                errors, warnings, issues.Count - errors - warnings);

            ReportForm.ShowReport(doc, issues);
        }

        // Written to a file in the temp folder, so running it never marks the
        // drawing as modified.
        [CommandMethod("PREPLOTDIAG")]
        public void RunDiagnostics()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }

            string report = ViewportDiagnostics.Run(doc);
            string path = Path.Combine(Path.GetTempPath(), "PrePlotCheck_diag.txt");
            // Writes UTF-8 without a byte order mark, overwriting the file from any earlier run.
            File.WriteAllText(path, report, new UTF8Encoding(false));
            doc.Editor.WriteMessage("\nDiagnostics saved: " + path);

            try
            {
                // Opening the file is only a convenience; if no program handles it, the failure is
                // ignored because the path has already been printed.
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
