// A stand-in for AutoCAD (Autodesk.AutoCAD.DatabaseServices): a drawing held in memory, with its
// layouts, blocks, entities, tables and dictionaries, and the host's file search. It is not
// AutoCAD and reads no drawing file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum FindFileHint
    {
        Default,
        FontFile,
        TrueTypeFontFile,
        XRefDrawing
    }

    public enum XrefStatus
    {
        NotAnXref,
        Resolved,
        Unloaded,
        FileNotFound,
        UnresolvedReference
    }

    public struct Handle
    {
        private readonly long _value;

        internal Handle(long value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value.ToString("X");
        }
    }

    /// <summary>
    /// Points at one object of a drawing; the default value points at nothing.
    /// </summary>
    public struct ObjectId
    {
        private readonly DBObject _object;

        internal ObjectId(DBObject obj)
        {
            _object = obj;
        }

        public bool IsNull
        {
            get { return _object == null; }
        }

        public RXClass ObjectClass
        {
            get { return RXObject.GetClass(_object.GetType()); }
        }

        public Handle Handle
        {
            get { return _object.Handle; }
        }

        /// <summary>
        /// Mode is ignored and no transaction is needed in this stub, unlike AutoCAD, where
        /// ObjectId.GetObject opens the object through the top transaction and fails when none is
        /// active.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            if (_object == null)
            {
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            }
            return _object;
        }
    }

    public abstract class DBObject
    {
        private static long _lastHandle;

        /// <summary>
        /// Handles come from one counter shared by all drawings and are given when the object is
        /// built, unlike AutoCAD, which gives a handle when the object is added to a database and
        /// keeps handles unique per drawing.
        /// </summary>
        protected DBObject()
        {
            Handle = new Handle(++_lastHandle);
            ObjectId = new ObjectId(this);
        }

        public ObjectId ObjectId { get; private set; }

        public Handle Handle { get; private set; }

    }

    public abstract class Entity : DBObject
    {
        protected Entity()
        {
            Layer = "0";
            Visible = true;
        }

        public string Layer { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// The block that holds the entity.
        /// </summary>
        public ObjectId OwnerId { get; internal set; }
    }

    public class Line : Entity
    {
    }

    public class DBPoint : Entity
    {
    }

    public class Dimension : Entity
    {
        /// <summary>
        /// Empty shows the measured value; "&lt;&gt;" stands for it inside other text.
        /// </summary>
        public string DimensionText { get; set; }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }

        public string TextString { get; set; }
    }

    public class AttributeCollection : IEnumerable
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            _ids.Add(attribute.ObjectId);
            return attribute.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return _ids.GetEnumerator();
        }
    }

    public class BlockReference : Entity
    {
        public BlockReference()
        {
            AttributeCollection = new AttributeCollection();
        }

        public AttributeCollection AttributeCollection { get; private set; }
    }

    public class Viewport : Entity
    {
        public bool On { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double CustomScale { get; set; }

        public bool Locked { get; set; }

        /// <summary>
        /// Numbered from 1 among the viewports that are on in the same layout, in the order they were
        /// added; -1 when off.
        /// </summary>
        public int Number
        {
            get
            {
                int number = 0;
                foreach (ObjectId id in (BlockTableRecord)OwnerId.GetObject(OpenMode.ForRead))
                {
                    var viewport = id.GetObject(OpenMode.ForRead) as Viewport;
                    if (viewport != null && viewport.On)
                    {
                        number++;
                        if (viewport == this)
                        {
                            return number;
                        }
                    }
                }
                return -1;
            }
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class SymbolTable : DBObject, IEnumerable
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        /// <summary>
        /// A repeated name is accepted here, unlike AutoCAD, which throws when the table already
        /// holds a record of that name.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            _ids.Add(record.ObjectId);
            return record.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return _ids.GetEnumerator();
        }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public LayerTableRecord()
        {
            IsPlottable = true;
        }

        public bool IsPlottable { get; set; }
    }

    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace)
            : this()
        {
            TypeFace = typeFace;
        }

        /// <summary>
        /// The TrueType typeface; empty for an SHX font.
        /// </summary>
        public string TypeFace { get; private set; }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; }

        public string BigFontFileName { get; set; }

        public FontDescriptor Font { get; set; }
    }

    /// <summary>
    /// A block: model space, a layout's paper space, or an xref when PathName is set.
    /// </summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        private readonly List<ObjectId> _entities = new List<ObjectId>();

        public string PathName { get; set; }

        public bool IsUnloaded { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.OwnerId = ObjectId;
            _entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return _entities.GetEnumerator();
        }
    }

    public class Layout : DBObject
    {
        public string LayoutName { get; set; }

        public int TabOrder { get; set; }

        public bool ModelType { get; internal set; }

        public ObjectId BlockTableRecordId { get; internal set; }
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value)
            : this()
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public ObjectId Value { get; private set; }
    }

    /// <summary>
    /// Keys ignore case and are listed in the order they were added.
    /// </summary>
    public class DBDictionary : DBObject, IEnumerable
    {
        private readonly Dictionary<string, ObjectId> _entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key)
        {
            return _entries.ContainsKey(key);
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException here, unlike AutoCAD, which throws its own
        /// Runtime.Exception with eKeyNotFound.
        /// </summary>
        public ObjectId GetAt(string key)
        {
            return _entries[key];
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            _entries[key] = value.ObjectId;
            return value.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, ObjectId> entry in _entries)
            {
                yield return new DBDictionaryEntry(entry.Key, entry.Value);
            }
        }
    }

    public class RasterImageDef : DBObject
    {
        public string SourceFileName { get; set; }

        public string ActiveFileName { get; set; }

        /// <summary>
        /// The named objects dictionary's ACAD_IMAGE_DICT, or a null id when the drawing has none.
        /// </summary>
        public static ObjectId GetImageDictionary(Database database)
        {
            var nod = (DBDictionary)database.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            return nod.Contains("ACAD_IMAGE_DICT") ? nod.GetAt("ACAD_IMAGE_DICT") : new ObjectId();
        }
    }

    public class UnderlayDefinition : DBObject
    {
        public string SourceFileName { get; set; }

        public string ActiveFileName { get; set; }
    }

    public class XrefGraphNode
    {
        internal XrefGraphNode(string name, ObjectId blockTableRecordId, XrefStatus xrefStatus)
        {
            Name = name;
            BlockTableRecordId = blockTableRecordId;
            XrefStatus = xrefStatus;
        }

        public string Name { get; private set; }

        public ObjectId BlockTableRecordId { get; private set; }

        public XrefStatus XrefStatus { get; private set; }
    }

    public class XrefGraph
    {
        private readonly List<XrefGraphNode> _nodes;

        internal XrefGraph(List<XrefGraphNode> nodes)
        {
            _nodes = nodes;
        }

        public int NumNodes
        {
            get { return _nodes.Count; }
        }

        public XrefGraphNode GetXrefNode(int index)
        {
            return _nodes[index];
        }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.GetObject(mode);
        }

        /// <summary>
        /// Commit does nothing in this stub, and Dispose rolls nothing back; in AutoCAD, disposing
        /// a transaction that was not committed undoes its changes.
        /// </summary>
        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Database
    {
        /// <summary>
        /// The new drawing gets only the Model layout, with no layer 0 and no Standard text style,
        /// unlike a new AutoCAD drawing, which always has layer 0 and the Standard style.
        /// </summary>
        public Database()
        {
            var blocks = new BlockTable();
            BlockTableId = blocks.ObjectId;
            ModelSpaceId = blocks.Add(new BlockTableRecord { Name = "*Model_Space" });
            LayerTableId = new LayerTable().ObjectId;
            TextStyleTableId = new TextStyleTable().ObjectId;
            NamedObjectsDictionaryId = new DBDictionary().ObjectId;
            var layouts = new DBDictionary();
            LayoutDictionaryId = layouts.ObjectId;
            layouts.SetAt("Model", new Layout { LayoutName = "Model", ModelType = true, BlockTableRecordId = ModelSpaceId });
            CurrentLayout = "Model";
            TransactionManager = new TransactionManager();
        }

        /// <summary>
        /// The drawing's file path; null while it is unsaved.
        /// </summary>
        public string Filename { get; set; }

        public ObjectId BlockTableId { get; private set; }

        public ObjectId LayerTableId { get; private set; }

        public ObjectId TextStyleTableId { get; private set; }

        public ObjectId LayoutDictionaryId { get; private set; }

        public ObjectId NamedObjectsDictionaryId { get; private set; }

        public TransactionManager TransactionManager { get; private set; }

        internal ObjectId ModelSpaceId { get; private set; }

        internal string CurrentLayout { get; set; }

        /// <summary>
        /// Adds a paper layout with its own empty paper space, as the last tab.
        /// </summary>
        public Layout CreateLayout(string name)
        {
            var layouts = (DBDictionary)LayoutDictionaryId.GetObject(OpenMode.ForWrite);
            int tab = 0;
            foreach (DBDictionaryEntry entry in layouts)
            {
                tab++;
            }
            var space = new BlockTableRecord { Name = "*Paper_Space" + tab };
            var layout = new Layout { LayoutName = name, TabOrder = tab, BlockTableRecordId = space.ObjectId };
            ((BlockTable)BlockTableId.GetObject(OpenMode.ForWrite)).Add(space);
            layouts.SetAt(name, layout);
            return layout;
        }

        /// <summary>
        /// Node 0 is this drawing, then one node per xref block. An xref is unloaded when marked so,
        /// else resolved when the host's file search finds its path.
        /// </summary>
        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
        {
            // includeGhosts is ignored here, and each call searches for the xref files again,
            // unlike AutoCAD, which reports the status found when the xrefs were resolved.
            var nodes = new List<XrefGraphNode>
            {
                new XrefGraphNode(Path.GetFileNameWithoutExtension(Filename ?? string.Empty), new ObjectId(), XrefStatus.NotAnXref)
            };
            foreach (ObjectId id in (BlockTable)BlockTableId.GetObject(OpenMode.ForRead))
            {
                var block = (BlockTableRecord)id.GetObject(OpenMode.ForRead);
                if (string.IsNullOrEmpty(block.PathName))
                {
                    continue;
                }
                XrefStatus status = XrefStatus.Resolved;
                if (block.IsUnloaded)
                {
                    status = XrefStatus.Unloaded;
                }
                else
                {
                    try
                    {
                        HostApplicationServices.Current.FindFile(block.PathName, this, FindFileHint.XRefDrawing);
                    }
                    catch (Runtime.Exception)
                    {
                        status = XrefStatus.FileNotFound;
                    }
                }
                nodes.Add(new XrefGraphNode(block.Name, id, status));
            }
            return new XrefGraph(nodes);
        }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database database)
        {
            return database.ModelSpaceId;
        }
    }

    public class HostApplicationServices
    {
        private static readonly HostApplicationServices Instance = new HostApplicationServices();

        private HostApplicationServices()
        {
            SupportFolders = new List<string>();
        }

        public static HostApplicationServices Current
        {
            get { return Instance; }
        }

        /// <summary>
        /// The support file search path, searched after the drawing's own folder.
        /// </summary>
        public List<string> SupportFolders { get; private set; }

        /// <summary>
        /// The full path of the file: the path as given, else its name in the drawing's folder or a
        /// support folder. Throws when it is nowhere.
        /// </summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            var folders = new List<string>();
            if (!string.IsNullOrEmpty(database.Filename))
            {
                folders.Add(Path.GetDirectoryName(database.Filename));
            }
            folders.AddRange(SupportFolders);

            if (Path.IsPathRooted(fileName) && File.Exists(fileName))
            {
                return fileName;
            }
            foreach (string folder in folders)
            {
                foreach (string candidate in new[] { Path.Combine(folder, fileName), Path.Combine(folder, Path.GetFileName(fileName)) })
                {
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            throw new Runtime.Exception(ErrorStatus.FilerError);
        }
    }
}
