/*
 * Returns every layout except the Model layout, opened for read in the caller's transaction and
 * sorted by TabOrder, so other checks report sheets in tab order.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace PrePlotCheck.Checks
{
    internal static class LayoutHelper
    {
        public static List<Layout> GetPaperLayouts(Database db, Transaction tr)
        {
            List<Layout> result = new List<Layout>();

            DBDictionary dict = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);

            foreach (DBDictionaryEntry entry in dict)
            {
                Layout layout = (Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
                // ModelType is true for the Model tab's layout.
                if (!layout.ModelType)
                {
                    result.Add(layout);
                }
            }

            result.Sort(delegate(Layout a, Layout b) { return a.TabOrder.CompareTo(b.TabOrder); });
            return result;
        }
    }
}
