namespace LANDETRO.VSS.Configuration
{
    /// <summary>
    /// Files of one component: a folder, a file specification ("*" or a name) and whether
    /// subfolders are included.
    /// </summary>
    public class ComponentFile
    {
        public string Path;
        public string FileSpec;
        public bool Recursive;

        public ComponentFile(string path, string fileSpec, bool recursive)
        {
            Path = path;
            FileSpec = fileSpec;
            Recursive = recursive;
        }
    }
}
