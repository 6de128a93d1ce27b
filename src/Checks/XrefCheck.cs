/*
 * Walks the host drawing's xref graph and reports each xref node by its status. Missing ones are
 * errors, unloaded ones are warnings, and resolved ones whose stored path is rooted are Info.
 * Issues are drawing-wide with no space name, and other statuses produce nothing.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System.Collections.Generic;
using System.IO;

namespace PrePlotCheck.Checks
{
    internal class XrefCheck : ICheck
    {
        public string Name
        {
            get { return "Xrefs"; }
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            XrefGraph graph = db.GetHostDwgXrefGraph(false);

            // Node 0 is the host drawing itself, so the loop starts at 1.
            for (int i = 1; i < graph.NumNodes; i++)
            {
                XrefGraphNode node = graph.GetXrefNode(i);

                string path = string.Empty;
                // If the block record cannot be opened, the message simply shows an empty path.
                try
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(node.BlockTableRecordId, OpenMode.ForRead);
                    path = btr.PathName;
                }
                catch
                {
                }

                switch (node.XrefStatus)
                {
                    case XrefStatus.FileNotFound:
                    case XrefStatus.UnresolvedReference:
                        issues.Add(new Issue(Severity.Error, Name, null,
                            string.Format("Xref '{0}' not found: {1}", node.Name, path),
                            Hints.XrefMissing));
                        // Both continue and break end this node, because nothing follows the
                        // switch.
                        continue;

                    case XrefStatus.Unloaded:
                        issues.Add(new Issue(Severity.Warning, Name, null,
                            string.Format("Xref '{0}' is unloaded and will not appear in the PDF: {1}", node.Name, path),
                            Hints.XrefUnloaded));
                        continue;

                    case XrefStatus.Resolved:
                        // For example, 'C:\Proj\base.dwg' is reported, while '.\base.dwg' is not.
                        if (IsAbsolute(path))
                        {
                            issues.Add(new Issue(Severity.Info, Name, null,
                                string.Format("Xref '{0}' uses an absolute path and will break on another machine: {1}", node.Name, path),
                                Hints.XrefAbsolutePath));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// True for a non-empty rooted path.
        /// </summary>
        private static bool IsAbsolute(string path)
        {
            // Any exception from the path check is treated as not absolute.
            try
            {
                return !string.IsNullOrEmpty(path) && Path.IsPathRooted(path);
            }
            catch
            {
                return false;
            }
        }
    }
}
