namespace LANDETRO.VSS.Configuration
{
    /// <summary>
    /// Files left out of the backup: a folder, a file specification and whether subfolders
    /// are included.
    /// </summary>
    public class ExcludeFile
    {
        public string Path;
        public string FileSpec;
        public bool Recursive;

        public ExcludeFile(string path, string fileSpec, bool recursive)
        {
            Path = path;
            FileSpec = fileSpec;
            Recursive = recursive;
        }
    }
}
