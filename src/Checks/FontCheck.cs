/*
 * Walks every text style and checks that its font files can be found, adding one drawing-wide
 * warning per missing file together with a TrueType or SHX fix hint. A style counts as TrueType
 * when it names a typeface or its file ends in .ttf, .ttc or .otf. Otherwise its SHX file, and any
 * big font file, are each looked up on their own.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System.Collections.Generic;
using System.IO;

namespace PrePlotCheck.Checks
{
    /// <summary>
    /// Reports fonts used by text styles that cannot be found.
    /// </summary>
    internal class FontCheck : ICheck
    {
        public string Name
        {
            get { return "Fonts"; }
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            TextStyleTable styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
            foreach (ObjectId id in styles)
            {
                TextStyleTableRecord style = (TextStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
                string file = style.FileName;

                // For example, FileName 'arial.ttf' with no typeface is checked here with
                // TrueTypeFontFile, while 'romans.shx' falls through to the SHX lookup.
                if (!string.IsNullOrEmpty(style.Font.TypeFace) || IsTrueTypeFile(file))
                {
                    // A style that names only its typeface is looked up by that name.
                    CheckFile(db, style, string.IsNullOrEmpty(file) ? style.Font.TypeFace : file,
                        FindFileHint.TrueTypeFontFile, Hints.FontTrueType, issues);
                    continue;
                }

                CheckFile(db, style, file, FindFileHint.FontFile, Hints.FontShx, issues);
                // A big font is optional, so it is checked only when one is named.
                if (!string.IsNullOrEmpty(style.BigFontFileName))
                {
                    CheckFile(db, style, style.BigFontFileName, FindFileHint.FontFile, Hints.FontShx, issues);
                }
            }
        }

        /// <summary>
        /// One whole-drawing warning per font file that cannot be found.
        /// </summary>
        private void CheckFile(Database db, TextStyleTableRecord style, string file, FindFileHint hint, string fix, List<Issue> issues)
        {
            if (!FileResolver.Exists(db, file, hint))
            {
                issues.Add(new Issue(Severity.Warning, Name, null,
                    string.Format("Text style '{0}' uses font '{1}', which cannot be found.", style.Name, file),
                    fix));
            }
        }

        private static bool IsTrueTypeFile(string file)
        {
            // Null becomes an empty string, which has no extension. Lower-casing lets 'ARIAL.TTF'
            // match too.
            string extension = Path.GetExtension(file ?? string.Empty).ToLowerInvariant();
            return extension == ".ttf" || extension == ".ttc" || extension == ".otf";
        }
    }
}
