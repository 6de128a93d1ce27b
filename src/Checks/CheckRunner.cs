/*
 * Runs each check in the fixed list against the drawing's database and returns all their findings
 * as one sorted list. All checks share one document lock, one transaction and one issue list. A
 * check that throws is replaced by a single Info issue with no layout, and the remaining checks
 * still run. The results are sorted by severity, then by place: whole drawing, then model space,
 * then paper layouts in the order LayoutHelper returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;

namespace PrePlotCheck.Checks
{
    public static class CheckRunner
    {
        /// <summary>
        /// The array order is the run order. LINQ sorting is stable, so this order also decides the
        /// order of issues with the same severity and place.
        /// </summary>
        private static readonly ICheck[] Checks = new ICheck[]
        {
            new XrefCheck(),
            new ExternalFilesCheck(),
            new FontCheck(),
            new NonPlotLayerCheck(),
            new DimensionTextCheck(),
            new LayoutCheck(),
            new TitleBlockCheck()
        };

        public static List<Issue> Run(Document doc)
        {
            var issues = new List<Issue>();
            var layoutOrder = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            Database db = doc.Database;
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ICheck check in Checks)
                {
                    try
                    {
                        check.Run(db, tr, issues);
                    }
                    catch (System.Exception ex)
                    {
                        issues.Add(new Issue(Severity.Info, check.Name, null,
                            "Check could not be completed: " + ex.Message));
                    }
                }

                int order = 0;
                foreach (Layout layout in LayoutHelper.GetPaperLayouts(db, tr))
                {
                    // Keys ignore case, so an issue naming "layout1" still finds "Layout1".
                    layoutOrder[layout.LayoutName] = order++;
                }

                tr.Commit();
            }

            return issues
                .OrderBy(i => i.Severity)
                .ThenBy(i => OrderKey(i, layoutOrder))
                .ToList();
        }

        /// <summary>
        /// Example: with layouts A and B at indexes 0 and 1, issues on null, "model", "B" and an
        /// unlisted name get keys -2, -1, 1 and -1, so an unlisted layout sorts together with model
        /// space.
        /// </summary>
        private static int OrderKey(Issue issue, Dictionary<string, int> layoutOrder)
        {
            const int wholeDrawingKey = -2;
            const int modelKey = -1;

            if (issue.Layout == null)
            {
                return wholeDrawingKey;
            }

            if (string.Equals(issue.Layout, Issue.ModelName, StringComparison.OrdinalIgnoreCase))
            {
                return modelKey;
            }

            int layoutTab;
            return layoutOrder.TryGetValue(issue.Layout, out layoutTab) ? layoutTab : modelKey;
        }
    }
}
