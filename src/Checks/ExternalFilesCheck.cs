/*
 * Reports raster image and PDF underlay definitions whose file cannot be located, as drawing-wide
 * errors with no space name. Both passes read definitions from dictionaries rather than from
 * placed entities, so each definition is checked once however often it is used. The path tried is
 * the active file name when it is set, otherwise the recorded source name, and the lookup goes
 * through FileResolver.Exists.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System;
using System.Collections.Generic;

namespace PrePlotCheck.Checks
{
    /// <summary>
    /// Raster images and PDF underlays: reports those whose file cannot be found.
    /// </summary>
    internal class ExternalFilesCheck : ICheck
    {
        public string Name
        {
            get { return "Images"; }
        }

        public void Run(Database db, Transaction tr, List<Issue> issues)
        {
            CheckImages(db, tr, issues);
            CheckPdfUnderlays(db, tr, issues);
        }

        private void CheckImages(Database db, Transaction tr, List<Issue> issues)
        {
            ObjectId dictId = RasterImageDef.GetImageDictionary(db);
            // With no image dictionary there are no raster definitions to check.
            if (dictId.IsNull)
            {
                return;
            }

            DBDictionary dict = (DBDictionary)tr.GetObject(dictId, OpenMode.ForRead);
            foreach (DBDictionaryEntry entry in dict)
            {
                RasterImageDef def = tr.GetObject(entry.Value, OpenMode.ForRead) as RasterImageDef;
                if (def == null)
                {
                    continue;
                }

                // ActiveFileName is preferred, and when it is empty the stored SourceFileName is
                // tried instead.
                string file = string.IsNullOrEmpty(def.ActiveFileName) ? def.SourceFileName : def.ActiveFileName;

                if (!FileResolver.Exists(db, file, FindFileHint.Default))
                {
                    issues.Add(new Issue(Severity.Error, Name, null,
                        string.Format("Image '{0}' not found: {1}", entry.Key, def.SourceFileName),
                        Hints.ImageMissing));
                }
            }
        }

        private void CheckPdfUnderlays(Database db, Transaction tr, List<Issue> issues)
        {
            DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            // When this named-object dictionary key is absent there are no PDF definitions to
            // check, and other underlay kinds are not looked at.
            if (!nod.Contains("ACAD_PDFDEFINITIONS"))
            {
                return;
            }

            DBDictionary pdfDict = (DBDictionary)tr.GetObject(nod.GetAt("ACAD_PDFDEFINITIONS"), OpenMode.ForRead);

            foreach (DBDictionaryEntry entry in pdfDict)
            {
                // Declared outside the try so the catch can report whatever path was read before
                // the failure.
                string recorded = null;
                string active = null;
                // Opening the definition can throw when it cannot be read.
                try
                {
                    UnderlayDefinition def = tr.GetObject(entry.Value, OpenMode.ForRead) as UnderlayDefinition;
                    if (def == null)
                    {
                        continue;
                    }
                    recorded = def.SourceFileName;
                    active = string.IsNullOrEmpty(def.ActiveFileName) ? recorded : def.ActiveFileName;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // An unreadable definition is reported as an error and skipped. The path shows
                    // 'unknown path' unless SourceFileName was read before the exception.
                    issues.Add(new Issue(Severity.Error, Name, null,
                        string.Format("PDF underlay '{0}' not found or cannot be read: {1} ({2})",
                        entry.Key, string.IsNullOrEmpty(recorded) ? "unknown path" : recorded, ex.ErrorStatus),
                        Hints.ImageMissing));
                    continue;
                }

                // active already falls back to recorded, so a definition with an empty
                // ActiveFileName still gets a real lookup.
                if (!FileResolver.Exists(db, active, FindFileHint.Default))
                {
                    issues.Add(new Issue(Severity.Error, Name, null,
                        string.Format("PDF underlay '{0}' not found: {1}", entry.Key, recorded),
                        Hints.ImageMissing));
                }
            }
        }
    }
}
