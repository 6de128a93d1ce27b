using Autodesk.AutoCAD.DatabaseServices;
using System.IO;

namespace PrePlotCheck.Checks
{
    /// <summary>
    /// Checks whether a drawing's reference (xref, image) can be located. Relative
    /// paths are tried against the drawing's own folder first, then AutoCAD's file search.
    /// </summary>
    internal static class FileResolver
    {
        /// <summary>
        /// Any failure while searching is treated as a missing file.
        /// </summary>
        public static bool Exists(Database db, string file, FindFileHint hint)
        {
            // Null, empty or blank paths count as missing.
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }

            try
            {
                string candidate = file;
                // An unsaved drawing has no Filename, so a relative path is then left to FindFile
                // alone.
                if (!Path.IsPathRooted(candidate) && !string.IsNullOrEmpty(db.Filename))
                {
                    string folder = Path.GetDirectoryName(db.Filename);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        candidate = Path.Combine(folder, file);
                    }
                }

                if (File.Exists(candidate))
                {
                    return true;
                }
            }
            catch
            {
            }

            // Reached when the direct test fails or throws; FindFile gets the path as stored, not
            // the combined one.
            try
            {
                string found = HostApplicationServices.Current.FindFile(file, db, hint);
                return !string.IsNullOrEmpty(found);
            }
            catch
            {
                return false;
            }
        }
    }
}
