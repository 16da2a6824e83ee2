// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime): command registration attribute and the add-in entry interface.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, Session = 1 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}
