/*
 * Adds one Info issue when the drawing has no paper layouts. Otherwise it adds one Info issue for
 * each layout with no viewport beyond its own sheet viewport. Entities are sorted only by the DXF
 * name read from their ids, without being opened.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System.Collections.Generic;

namespace PrePlotCheck.Checks
{
    internal class LayoutCheck : ICheck
    {
        public string Name
        {
            get { return "Layouts"; }
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            List<Layout> layouts = LayoutHelper.GetPaperLayouts(db, tr);

            if (layouts.Count == 0)
            {
                issues.Add(new Issue(Severity.Info, Name, null,
                    "The drawing has no paper space layouts.", null));
                return;
            }

            foreach (Layout layout in layouts)
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);

                int viewports = 0;
                int others = 0;

                foreach (ObjectId id in space)
                {
                    if (id.ObjectClass.DxfName == "VIEWPORT")
                    {
                        viewports++;
                    }
                    else
                    {
                        others++;
                    }
                }

                // The first VIEWPORT is taken as the layout's own sheet viewport. So 3 viewports
                // means 2 drawing viewports, and 0 or 1 means none.
                int drawing = viewports > 0 ? viewports - 1 : 0;

                if (drawing == 0)
                {
                    // A layout with nothing else on it is called empty; otherwise it still prints
                    // its paper-space content.
                    issues.Add(new Issue(Severity.Info, Name, layout.LayoutName,
                        others == 0 ? "Layout is empty." : "Layout has no viewports. It prints only what is drawn directly in paper space (frame, title block, images).",
                        Hints.LayoutNoViewport));
                }
            }
        }
    }
}
