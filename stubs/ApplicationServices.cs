// A stand-in for AutoCAD (Autodesk.AutoCAD.ApplicationServices and EditorInput): the documents,
// the command line, the host's events and its windows. It is not AutoCAD.
using System;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        /// <summary>
        /// Shows the form without waiting for it; the host's message loop keeps it running.
        /// </summary>
        public static void ShowModelessDialog(Form formToShow)
        {
            formToShow.Show();
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public string Name { get; private set; }
    }

    public class DocumentCollection
    {
        private Document _active;

        public event EventHandler<DocumentCollectionEventArgs> DocumentActivated;

        /// <summary>
        /// Setting it makes that document the active one and raises DocumentActivated.
        /// </summary>
        public Document MdiActiveDocument
        {
            get { return _active; }
            set
            {
                _active = value;
                if (value != null && DocumentActivated != null)
                {
                    DocumentActivated(this, new DocumentCollectionEventArgs());
                }
            }
        }
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Document
    {
        public Document(Database database)
        {
            Database = database;
            Editor = new Editor();
        }

        public Database Database { get; private set; }

        public Editor Editor { get; private set; }

        /// <summary>
        /// The drawing's file path, as the database holds it.
        /// </summary>
        public string Name
        {
            get { return Database.Filename; }
        }

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }

        /// <summary>
        /// Runs what is typed as on the command line: a space or a line break ends each command.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (activate)
            {
                Core.Application.DocumentManager.MdiActiveDocument = this;
            }

            var name = new StringBuilder();
            foreach (char c in command)
            {
                if (c != ' ' && c != '\n' && c != '\r')
                {
                    name.Append(c);
                    continue;
                }
                if (name.Length > 0)
                {
                    if (echoCommand)
                    {
                        Editor.WriteMessage("\nCommand: " + name);
                    }
                    if (!ExtensionLoader.Run(name.ToString()))
                    {
                        Editor.WriteMessage("\nUnknown command \"{0}\".", name);
                    }
                    name.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Acts on the active drawing's layouts.
    /// </summary>
    public class LayoutManager
    {
        private static readonly LayoutManager Instance = new LayoutManager();

        public static LayoutManager Current
        {
            get { return Instance; }
        }

        /// <summary>
        /// Setting a name that is no layout of the drawing throws.
        /// </summary>
        public string CurrentLayout
        {
            get { return Core.Application.DocumentManager.MdiActiveDocument.Database.CurrentLayout; }
            set
            {
                Database db = Core.Application.DocumentManager.MdiActiveDocument.Database;
                var layouts = (DBDictionary)db.LayoutDictionaryId.GetObject(OpenMode.ForRead);
                if (!layouts.Contains(value))
                {
                    throw new Runtime.Exception(ErrorStatus.InvalidInput);
                }
                db.CurrentLayout = ((Layout)layouts.GetAt(value).GetObject(OpenMode.ForRead)).LayoutName;
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly DocumentCollection Documents = new DocumentCollection();

        public static DocumentCollection DocumentManager
        {
            get { return Documents; }
        }

        public static event EventHandler<SystemVariableChangedEventArgs> SystemVariableChanged;

        /// <summary>
        /// Raised on the host's idle ticks, which are those of the Windows Forms message loop.
        /// </summary>
        public static event EventHandler Idle
        {
            add { System.Windows.Forms.Application.Idle += value; }
            remove { System.Windows.Forms.Application.Idle -= value; }
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// The command line, written to standard output.
    /// </summary>
    public class Editor
    {
        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }
    }
}
