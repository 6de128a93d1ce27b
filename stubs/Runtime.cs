// A stand-in for AutoCAD (Autodesk.AutoCAD.Runtime): the host's class information, errors and the
// loading of a plug-in with its commands. It is not AutoCAD.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    public enum ErrorStatus
    {
        NullObjectId,
        InvalidInput,
        FilerError
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus)
            : base(errorStatus.ToString())
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; private set; }
    }

    public class RXClass
    {
        // Class names the drawing file format gives that differ from the class's own name.
        private static readonly Dictionary<string, string> DxfNames = new Dictionary<string, string>
        {
            { "BlockReference", "INSERT" },
            { "DBPoint", "POINT" }
        };

        private readonly Type _type;

        internal RXClass(Type type)
        {
            _type = type;
        }

        public string DxfName
        {
            get
            {
                string name;
                return DxfNames.TryGetValue(_type.Name, out name) ? name : _type.Name.ToUpperInvariant();
            }
        }

        public bool IsDerivedFrom(RXClass other)
        {
            return other._type.IsAssignableFrom(_type);
        }
    }

    public static class RXObject
    {
        public static RXClass GetClass(Type type)
        {
            return new RXClass(type);
        }
    }

    /// <summary>
    /// The host's part of loading a plug-in: its IExtensionApplication classes are started and its
    /// [CommandMethod] methods become commands.
    /// </summary>
    public static class ExtensionLoader
    {
        private static readonly Dictionary<string, MethodInfo> Commands =
            new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        public static void Load(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods())
                {
                    var command = (CommandMethodAttribute)method.GetCustomAttribute(typeof(CommandMethodAttribute));
                    if (command != null)
                    {
                        Commands[command.GlobalName] = method;
                    }
                }
            }
            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    ((IExtensionApplication)Activator.CreateInstance(type)).Initialize();
                }
            }
        }

        /// <summary>
        /// Runs a loaded command; false when no command has that name.
        /// </summary>
        internal static bool Run(string name)
        {
            MethodInfo method;
            if (!Commands.TryGetValue(name, out method))
            {
                return false;
            }
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            return true;
        }
    }
}
