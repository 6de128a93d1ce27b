/*
 * Reads block attributes on each paper layout to find placeholder values, empty sheet numbers and
 * titles, repeated sheet numbers, and layouts with no sheet number. Attribute tags are normalised
 * and matched against fixed tag lists. Non-empty sheet numbers are collected across layouts in one
 * case-insensitive map, so duplicates can only be judged after every layout has been read. Whether
 * a missing number becomes a per-layout warning or one drawing-wide note depends on whether any
 * layout had a recognised number attribute.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrePlotCheck.Checks
{
    internal class TitleBlockCheck : ICheck
    {
        private static readonly Regex Placeholder = new Regex(
            @"^\W*(TBD|TBC|TODO|XXX+|\?{2,})\W*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Stored in normalised form; 'SHEET' and 'NUMBER' on their own also count as sheet number
        /// tags.
        /// </summary>
        private static readonly string[] NumberTags = new string[]
        {
            "SHEETNUMBER", "SHEETNO", "SHEETNUM", "DWGNO", "DRAWINGNUMBER", "DRAWINGNO", "SHEET", "NUMBER"
        };

        private static readonly string[] TitleTags = new string[]
        {
            "SHEETTITLE", "TITLE", "DRAWINGTITLE", "SHEETNAME", "DWGTITLE"
        };

        public string Name
        {
            get { return "Title block"; }
        }

        private static string Normalize(string tag)
        {
            // Upper-cases the tag and drops spaces, underscores and hyphens, so 'Sheet_No' and
            // 'sheet-no' both become 'SHEETNO'. Null gives an empty string.
            return Regex.Replace((tag ?? string.Empty).ToUpperInvariant(), @"[\s_\-]", string.Empty);
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            // Keyed by sheet number case-insensitively, so 'A-101' and 'a-101' count as the same
            // number. Each list holds the names of the layouts that use it.
            Dictionary<string, List<string>> numbers = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);
            List<string> layoutsWithoutAttribs = new List<string>();
            bool foundNumberAttrib = false;

            foreach (Layout layout in LayoutHelper.GetPaperLayouts(db, tr))
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);

                bool layoutHasNumber = false;

                foreach (ObjectId id in space)
                {
                    // Only block references can carry attributes, so other entities are skipped by
                    // DXF name before opening.
                    if (id.ObjectClass.DxfName != "INSERT")
                    {
                        continue;
                    }

                    BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br == null)
                    {
                        continue;
                    }

                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        AttributeReference att = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                        if (att == null)
                        {
                            continue;
                        }

                        string tag = Normalize(att.Tag);
                        string value = (att.TextString ?? string.Empty).Trim();

                        // Runs for every attribute, including sheet number and title ones. So a
                        // 'TBD' sheet number gives this warning and is still collected as a
                        // number.
                        if (value.Length > 0 && Placeholder.IsMatch(value))
                        {
                            issues.Add(new Issue(Severity.Warning, Name, layout.LayoutName,
                                string.Format("Attribute {0} contains a placeholder value '{1}'.", att.Tag, value),
                                Hints.TitleBlockFill));
                        }

                        bool isNumber = System.Array.IndexOf(NumberTags, tag) >= 0;
                        bool isTitle = System.Array.IndexOf(TitleTags, tag) >= 0;

                        if (isNumber)
                        {
                            foundNumberAttrib = true;
                            // Set even when the value is empty, so an empty number gives only the
                            // 'empty' warning and not a missing-attribute one.
                            layoutHasNumber = true;

                            if (value.Length == 0)
                            {
                                issues.Add(new Issue(Severity.Warning, Name, layout.LayoutName,
                                    "Sheet number is empty.",
                                    Hints.TitleBlockFill));
                            }
                            else
                            {
                                List<string> sheets;
                                if (!numbers.TryGetValue(value, out sheets))
                                {
                                    sheets = new List<string>();
                                    numbers[value] = sheets;
                                }
                                // A block repeated on one layout with the same number does not
                                // make that layout a duplicate of itself.
                                if (!sheets.Contains(layout.LayoutName))
                                {
                                    sheets.Add(layout.LayoutName);
                                }
                            }
                        }
                        else if (isTitle && value.Length == 0)
                        {
                            issues.Add(new Issue(Severity.Warning, Name, layout.LayoutName,
                                "Sheet title is empty.",
                                Hints.TitleBlockFill));
                        }
                    }
                }

                if (!layoutHasNumber)
                {
                    layoutsWithoutAttribs.Add(layout.LayoutName);
                }
            }

            // For example, '01' on Layout1 and Layout2 gives two Error issues, one per layout,
            // each listing 'Layout1, Layout2'.
            foreach (KeyValuePair<string, List<string>> pair in numbers.Where(delegate(KeyValuePair<string, List<string>> p) { return p.Value.Count > 1; }))
            {
                string sheets = string.Join(", ", pair.Value);
                foreach (string layout in pair.Value)
                {
                    issues.Add(new Issue(Severity.Error, Name, layout,
                        string.Format("Sheet number '{0}' is used on several layouts: {1}.", pair.Key, sheets),
                        Hints.SheetNumberDuplicate));
                }
            }

            if (!foundNumberAttrib)
            {
                // No layout has a number attribute here, so this list holds every layout. It is
                // empty only when there are no paper layouts, and then nothing is reported.
                if (layoutsWithoutAttribs.Count > 0)
                {
                    issues.Add(new Issue(Severity.Info, Name, null,
                        "No sheet number attribute recognised (looked for tags like SHEET_NUMBER, SHEETNO, DWG_NO). Duplicate-number check skipped.",
                        Hints.SheetNumberNotRecognised));
                }
            }
            else
            {
                foreach (string layout in layoutsWithoutAttribs)
                {
                    issues.Add(new Issue(Severity.Warning, Name, layout,
                        "No sheet number attribute found on this layout.",
                        Hints.SheetNumberAttributeMissing));
                }
            }
        }
    }
}
