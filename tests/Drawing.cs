using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Checks;
using PrePlotCheck.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrePlotCheck.Tests
{
    /// <summary>
    /// Puts drawings together through the stand-in and runs the checks on them.
    /// </summary>
    internal static class Drawing
    {
        /// <summary>
        /// A new drawing saved, in name only, as Plan.dwg in a new empty folder.
        /// </summary>
        public static Database New()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PrePlotCheckTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return new Database { Filename = Path.Combine(folder, "Plan.dwg") };
        }

        /// <summary>
        /// Creates an empty file beside the drawing and gives its full path.
        /// </summary>
        public static string FileBeside(Database db, string name)
        {
            string path = Path.Combine(Path.GetDirectoryName(db.Filename), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Empty);
            return path;
        }

        public static T Open<T>(ObjectId id) where T : DBObject
        {
            return (T)id.GetObject(OpenMode.ForWrite);
        }

        public static BlockTableRecord Model(Database db)
        {
            return Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(db));
        }

        /// <summary>
        /// A new paper layout holding its own paper space viewport, as an activated layout does.
        /// </summary>
        public static BlockTableRecord Sheet(Database db, string name)
        {
            var space = Open<BlockTableRecord>(db.CreateLayout(name).BlockTableRecordId);
            space.AppendEntity(new Viewport { On = true });
            return space;
        }

        /// <summary>
        /// A dictionary in the named objects dictionary, added when missing.
        /// </summary>
        public static DBDictionary Named(Database db, string key)
        {
            var nod = Open<DBDictionary>(db.NamedObjectsDictionaryId);
            if (!nod.Contains(key))
            {
                nod.SetAt(key, new DBDictionary());
            }
            return Open<DBDictionary>(nod.GetAt(key));
        }

        public static BlockReference TitleBlock(BlockTableRecord space, params string[] tagsAndValues)
        {
            var block = new BlockReference();
            space.AppendEntity(block);
            for (int i = 0; i < tagsAndValues.Length; i += 2)
            {
                block.AttributeCollection.AppendAttribute(new AttributeReference { Tag = tagsAndValues[i], TextString = tagsAndValues[i + 1] });
            }
            return block;
        }

        /// <summary>
        /// The issues of one check as "Severity|Layout|Message" lines, in the order CheckRunner gives.
        /// </summary>
        public static List<string> Check(Database db, string check)
        {
            return CheckRunner.Run(new Document(db))
                .Where(i => i.Category == check)
                .Select(i => i.Severity + "|" + i.Layout + "|" + i.Message)
                .ToList();
        }
    }
}
