// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider, which no registry serves. It holds
// no licensing: a key is registered as no licence, and no key counts as valid.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
