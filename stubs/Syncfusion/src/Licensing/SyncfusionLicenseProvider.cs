// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider, which no registry serves. The
// licence key is accepted and nothing is checked.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
