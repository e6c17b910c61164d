using System.Collections.Generic;

namespace LANDETRO.VSS.Configuration
{
    /// <summary>
    /// One component of the VSS writer metadata: its type, name, caption, logical path (the
    /// names of its parent components joined with '\'; empty for a top-level component), the
    /// selectable flags and its files.
    /// </summary>
    public class Component
    {
        private const char Separator = '\\';

        public VSS_COMPONENT_TYPE Type;
        public string Name;
        public string Caption;
        /// <summary>
        /// Logical path of the component's parent; empty at the top.
        /// </summary>
        public string Path;
        public bool Selectable;
        public bool SelectableForRestore;
        private readonly List<ComponentFile> files = new List<ComponentFile>();

        public Component(VSS_COMPONENT_TYPE type, string name, string caption, bool selectable, bool selectableForRestore)
            : this(type, name, caption, string.Empty, selectable, selectableForRestore)
        {
        }

        public Component(VSS_COMPONENT_TYPE type, string name, string caption, string path, bool selectable, bool selectableForRestore)
        {
            Type = type;
            Name = name;
            Caption = caption;
            Path = path ?? string.Empty;
            Selectable = selectable;
            SelectableForRestore = selectableForRestore;
        }

        public List<ComponentFile> Files
        {
            get { return files; }
        }

        /// <summary>
        /// Adds the files matching fileSpec in folder path (and its subfolders when recursive).
        /// </summary>
        public void AddFile(string path, string fileSpec, bool recursive)
        {
            files.Add(new ComponentFile(path, fileSpec, recursive));
        }

        /// <summary>
        /// The logical path of a component that sits directly under the top-level component name.
        /// </summary>
        public static string RootPath(string name)
        {
            return (name ?? string.Empty).Trim(Separator);
        }

        /// <summary>
        /// Joins two logical path parts with '\'.
        /// </summary>
        public static string PathCombine(string path1, string path2)
        {
            string first = (path1 ?? string.Empty).Trim(Separator);
            string second = (path2 ?? string.Empty).Trim(Separator);
            if (first.Length == 0)
                return second;
            if (second.Length == 0)
                return first;
            return first + Separator + second;
        }
    }
}
