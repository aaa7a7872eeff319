// Stand-in for the maker's FileDownloadFinishedEventArgs (Branelor.WebUpdate.Dialog): the file an
// update download has written.
using System;

namespace Branelor.WebUpdate.Dialog
{
    public class FileDownloadFinishedEventArgs : EventArgs
    {
        public FileDownloadFinishedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
