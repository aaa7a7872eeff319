using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace BranelorWpfFolderBrowser
{
    /// <summary>
    /// Lets the user choose a folder from a WPF window: the chosen folder is FileName, the browser
    /// starts at InitialDirectory.
    /// </summary>
    public class WPFFolderBrowserDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// True when a folder was chosen, false when the user cancelled.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? string.Empty })
            {
                var ownerHandle = new NativeWindowHandle(owner == null ? System.IntPtr.Zero : new WindowInteropHelper(owner).Handle);
                if (dialog.ShowDialog(ownerHandle) != DialogResult.OK)
                {
                    return false;
                }

                FileName = dialog.SelectedPath;
                return true;
            }
        }

        private class NativeWindowHandle : System.Windows.Forms.IWin32Window
        {
            public NativeWindowHandle(System.IntPtr handle)
            {
                Handle = handle;
            }

            public System.IntPtr Handle { get; }
        }
    }
}
