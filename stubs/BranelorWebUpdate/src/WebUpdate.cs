// Stand-in for the maker's WebUpdate (Branelor.WebUpdate), the client of an update server that
// can't be had: there is no server to ask, so it finds no newer version and downloads nothing; with
// ShowNoChangedDialog it says so.
using System;
using System.Threading.Tasks;
using System.Windows;
using Branelor.WebUpdate.Dialog;

namespace Branelor.WebUpdate
{
    public class WebUpdate
    {
        private readonly WebUpdateSettings settings;
        private readonly string currentVersion;

        public WebUpdate(WebUpdateSettings settings, string currentVersion, bool interactive)
        {
            this.settings = settings;
            this.currentVersion = currentVersion;
        }

        public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

        public Task ShowDialogAndCheck(Window owner)
        {
            if (settings.DialogStyle == WebUpdateSettings.enDialogStyle.ShowNoChangedDialog)
            {
                MessageBox.Show("No update server available. " + settings.ProductName + " " + currentVersion + " stays installed.", "Check for updates");
            }

            return Task.CompletedTask;
        }
    }
}
