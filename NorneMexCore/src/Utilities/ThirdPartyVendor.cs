using System.Collections.Generic;

namespace NorneMex.Utilities
{
    /// <summary>
    /// The third-party vendors whose devices or features the program was set up for.
    /// </summary>
    public class ThirdPartyVendor
    {
        private readonly List<string> vendors = new List<string>();

        public void AddVendor(string vendor)
        {
            if (!vendors.Contains(vendor))
            {
                vendors.Add(vendor);
            }
        }

        public List<string> GetVendorList()
        {
            return new List<string>(vendors);
        }
    }
}
