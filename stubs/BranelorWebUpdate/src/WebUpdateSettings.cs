// Stand-in for the maker's WebUpdateSettings (Branelor.WebUpdate), the client of an update server
// that can't be had: which product to look for updates of and how the result is shown.
namespace Branelor.WebUpdate
{
    public class WebUpdateSettings
    {
        public enum enDialogStyle
        {
            ShowNoChangedDialog,
        }

        public WebUpdateSettings(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; }

        public enDialogStyle DialogStyle { get; set; }
    }
}
