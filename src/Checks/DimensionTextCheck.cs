/*
 * Finds dimensions in model space and in each paper layout whose text holds a typed number instead
 * of the measured value. It reports one warning per space that has any. Run resolves the dimension
 * RXClass once and passes it to Scan for every space. Scan uses IsHandTyped on each dimension,
 * counts the matches and keeps up to three short samples for the message.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using PrePlotCheck.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrePlotCheck.Checks
{
    /// <summary>
    /// Warns about dimensions whose text has been replaced by hand with a number.
    /// A <> inside the text keeps the measured value and is ignored.
    /// </summary>
    internal class DimensionTextCheck : ICheck
    {
        /// <summary>
        /// Matches any decimal digit, so text without one, such as a plain note, is not counted as
        /// a typed number.
        /// </summary>
        private static readonly Regex HasDigit = new Regex(@"\d", RegexOptions.Compiled);

        public string Name
        {
            get { return "Dimensions"; }
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            // Resolved once so that Scan can test each object's class from its id without opening
            // it.
            RXClass dimensionClass = RXObject.GetClass(typeof(Dimension));

            Scan(tr, SymbolUtilityServices.GetBlockModelSpaceId(db), Issue.ModelName, dimensionClass, issues);

            foreach (Layout layout in LayoutHelper.GetPaperLayouts(db, tr))
            {
                Scan(tr, layout.BlockTableRecordId, layout.LayoutName, dimensionClass, issues);
            }
        }

        private void Scan(Transaction tr, ObjectId spaceId, string spaceName, RXClass dimensionClass, List<Issue> issues)
        {
            BlockTableRecord space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead);

            int count = 0;
            List<string> samples = new List<string>();

            foreach (ObjectId id in space)
            {
                // This class test on the id is cheap, so only dimensions and types derived from
                // them get opened.
                if (!id.ObjectClass.IsDerivedFrom(dimensionClass))
                {
                    continue;
                }

                Dimension dim = tr.GetObject(id, OpenMode.ForRead) as Dimension;
                if (dim == null)
                {
                    continue;
                }

                string text = dim.DimensionText;
                if (IsHandTyped(text))
                {
                    count++;

                    string sample = text.Trim();
                    // Text longer than 24 characters is cut to its first 24 plus an ellipsis,
                    // which keeps the message short.
                    if (sample.Length > 24)
                    {
                        sample = sample.Substring(0, 24) + "...";
                    }

                    // At most three distinct samples are kept, while count still includes every
                    // match.
                    if (samples.Count < 3 && !samples.Contains(sample))
                    {
                        samples.Add(sample);
                    }
                }
            }

            if (count == 0)
            {
                return;
            }

            string list = string.Join(", ", samples.Select(delegate(string s) { return "[" + s + "]"; }));

            string message = string.Format(
                "{0} {1} hand-typed text (e.g. {2}). The number will not update if the geometry changes.",
                count, count == 1 ? "dimension has" : "dimensions have", list);

            issues.Add(new Issue(Severity.Warning, Name, spaceName, message, Hints.DimensionTextOverride));
        }

        private static bool IsHandTyped(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // '<>' stands for the measured value, so text like '<> TYP' still follows the
            // geometry. For example, '1200' counts as hand typed, but 'SEE DETAIL' does not
            // because it has no digit.
            if (text.Contains("<>"))
            {
                return false;
            }
            return HasDigit.IsMatch(text);
        }
    }
}
