using System;
using Brametra.DataAccess.Common;



namespace Brametra.DataAccess.LocalFS
{
    /// <summary>
    /// Identifies an item by its file path; ToString gives "Path: " followed by the path, e.g.
    /// "Path: Inbox\\x.eml".
    /// </summary>
    class LocalFSItemId : BrametraItemId
    {
        string path_;

        internal LocalFSItemId(String path)
        {
            path_ = path;
        }

        public String Path => path_;

        public override String ToString()
        {
            var str = new System.Text.StringBuilder();
            
            str.Append("Path: ");
            str.Append(path_);

            return str.ToString();
        }

    }
}
