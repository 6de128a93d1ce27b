/*
 * Builds a plain-text report of the viewports on each layout that LayoutHelper.GetPaperLayouts
 * returns, for PREPLOTDIAG to save. The header names the drawing and the current layout. Each
 * layout then gets its name and tab order, one line per viewport entity, and a count of all other
 * entities in its block. Everything is opened for read inside one locked transaction.
 */
using System.IO;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Checks;

namespace PrePlotCheck
{
    // Diagnostics for viewport problems. Dumps what the drawing really holds per
    // layout, so the cause can be told apart.
    internal static class ViewportDiagnostics
    {
        public static string Run(Document doc)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Pre-Plot Check diagnostics");
            sb.AppendLine("Drawing: " + Path.GetFileName(doc.Name));
            sb.AppendLine("Current layout: " + LayoutManager.Current.CurrentLayout);
            sb.AppendLine();

            Database db = doc.Database;
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (Layout layout in LayoutHelper.GetPaperLayouts(db, tr))
                {
                    var btr = (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);
                    sb.AppendLine(string.Format("Layout '{0}' (tab {1})", layout.LayoutName, layout.TabOrder));

                    int other = 0;
                    foreach (ObjectId id in btr)
                    {
                        // The entity class is read from the ObjectId, so only viewports are opened
                        // and anything else just adds to the count.
                        if (id.ObjectClass.DxfName != "VIEWPORT")
                        {
                            other++;
                            continue;
                        }

                        var vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                        // Sizes are rounded to two decimals and the scale to four, so a width of
                        // 297.004 prints as 297 and a scale of 0.02 as 0.02.
                        sb.AppendLine(string.Format(
                            "  viewport handle={0} number={1} on={2} visible={3} " +
                            "size={4:0.##}x{5:0.##} scale={6:0.####} locked={7} layer={8}",
                            id.Handle, vp.Number, vp.On, vp.Visible,
                            vp.Width, vp.Height, vp.CustomScale, vp.Locked, vp.Layer));
                    }

                    sb.AppendLine("  other entities on the layout: " + other);
                }
                tr.Commit();
            }

            return sb.ToString();
        }
    }
}
