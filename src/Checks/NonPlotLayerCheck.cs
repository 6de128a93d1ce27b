/*
 * Reports objects that will not print because their layer is set not to plot or is Defpoints, as
 * one issue per layer per space. Run builds a case-insensitive set of these layer names once. Scan
 * then visits model space and each paper layout in tab order. For each layer it tallies how many
 * top-level entities sit on it and which DXF types they are; objects inside block definitions are
 * not visited.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrePlotCheck.Checks
{
    /// <summary>
    /// Geometry on non-plotting layers (or on Defpoints) does not appear in the plot.
    /// </summary>
    internal class NonPlotLayerCheck : ICheck
    {
        /// <summary>
        /// Compared case-insensitively throughout, so 'DEFPOINTS' and 'defpoints' are treated the
        /// same.
        /// </summary>
        private const string Defpoints = "Defpoints";

        public string Name
        {
            get { return "Layers"; }
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            // Defpoints never plots, whatever its Plot setting says.
            HashSet<string> nonPlot = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Defpoints };

            LayerTable layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            foreach (ObjectId id in layers)
            {
                LayerTableRecord layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                // Layers whose Plot setting is off join the set alongside Defpoints.
                if (!layer.IsPlottable)
                {
                    nonPlot.Add(layer.Name);
                }
            }

            Scan(tr, SymbolUtilityServices.GetBlockModelSpaceId(db), Issue.ModelName, nonPlot, issues);

            foreach (Layout layout in LayoutHelper.GetPaperLayouts(db, tr))
            {
                Scan(tr, layout.BlockTableRecordId, layout.LayoutName, nonPlot, issues);
            }
        }

        private void Scan(Transaction tr, ObjectId spaceId, string spaceName, HashSet<string> nonPlot, List<Issue> issues)
        {
            BlockTableRecord space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead);

            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, HashSet<string>> types = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (ObjectId id in space)
            {
                string dxf = id.ObjectClass.DxfName ?? string.Empty;
                // Viewports are skipped and are not counted as content on a non-plotting layer.
                if (dxf == "VIEWPORT")
                {
                    continue;
                }

                // Non-entity objects have no layer and are passed over.
                Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent == null)
                {
                    continue;
                }

                string layer = ent.Layer;
                if (!nonPlot.Contains(layer))
                {
                    continue;
                }

                // Points on Defpoints are not reported.
                if (dxf == "POINT" && string.Equals(layer, Defpoints, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // TryGetValue leaves c at 0 for a new layer, so the first object stores 1.
                int c;
                counts.TryGetValue(layer, out c);
                counts[layer] = c + 1;

                HashSet<string> set;
                if (!types.TryGetValue(layer, out set))
                {
                    set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    types[layer] = set;
                }
                set.Add(dxf);
            }

            // Layers are reported in name order so the output is stable between runs.
            foreach (string layer in counts.Keys.OrderBy(delegate(string k) { return k; }, StringComparer.OrdinalIgnoreCase))
            {
                bool isDefpoints = string.Equals(layer, Defpoints, StringComparison.OrdinalIgnoreCase);
                int count = counts[layer];
                // DXF names are lower-cased and sorted, and only the first four are listed. For
                // example, arc, circle, insert, line and text give 'arc, circle, insert, line,
                // ...'.
                List<string> typeList = types[layer]
                    .Select(delegate(string t) { return t.ToLowerInvariant(); })
                    .OrderBy(delegate(string t) { return t; }, StringComparer.Ordinal)
                    .ToList();

                string typeDesc = string.Join(", ", typeList.Take(4));
                if (typeList.Count > 4)
                {
                    typeDesc += ", ...";
                }

                string message = string.Format("{0} {1} on non-plotting layer '{2}' will not appear in the PDF ({3}).",
                    count, count == 1 ? "object" : "objects", layer, typeDesc);

                // Defpoints objects get a Warning and the Defpoints hint, while objects on other
                // switched-off layers get Info.
                issues.Add(new Issue(isDefpoints ? Severity.Warning : Severity.Info, Name, spaceName, message,
                    isDefpoints
                        ? Hints.DefpointsLayer
                        : Hints.NonPlotLayer));
            }
        }
    }
}
