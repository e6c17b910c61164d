/*
 * Serializable holder for a folder path plus whether a search should include its subfolders; the
 * parameterless and one-argument constructors leave subfolder searching off.
 */
using System;

namespace BradaTro.Web.UserControls
{
    [Serializable()]
    public class FolderOpt
    {
        public bool boolSearchSubFolders;
        public string strFolderPath;
        public FolderOpt()
        {

        }
        public FolderOpt(string _folderpath, bool _SearchSubFolders)
        {
            strFolderPath = _folderpath;
            boolSearchSubFolders = _SearchSubFolders;
        }
        public FolderOpt(string _folderpath)
        {
            strFolderPath = _folderpath;
            boolSearchSubFolders = false;
        }
    }
}
