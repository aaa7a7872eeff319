using System;
using System.IO;

namespace Branelor.Tools
{
    /// <summary>
    /// Locations of a program's configuration files: below the user's or the common application data
    /// folder, in a folder of the company and one of the product.
    /// </summary>
    public class ConfigFileHelper
    {
        private const string CompanyName = "Branelor";

        private readonly string fileName;
        private readonly string productName;

        public ConfigFileHelper(string fileName, string productName)
        {
            this.fileName = fileName;
            this.productName = productName;
        }

        /// <summary>
        /// The folder "company\product" below the given special folder.
        /// </summary>
        public static string GetSpecialFolderCompanyProductPath(Environment.SpecialFolder folder, string productName)
        {
            return Path.Combine(Environment.GetFolderPath(folder), CompanyName, productName);
        }

        /// <summary>
        /// The file in the user's application data folder; <paramref name="createDirectory"/> creates its folder if missing.
        /// </summary>
        public string GetUserAppDataIniFileName(bool createDirectory)
        {
            return GetFileName(Environment.SpecialFolder.ApplicationData, createDirectory);
        }

        /// <summary>
        /// The file in the application data folder common to all users; <paramref name="createDirectory"/> creates its folder if missing.
        /// </summary>
        public string GetCommonAppDataIniFileName(bool createDirectory)
        {
            return GetFileName(Environment.SpecialFolder.CommonApplicationData, createDirectory);
        }

        private string GetFileName(Environment.SpecialFolder folder, bool createDirectory)
        {
            string directory = GetSpecialFolderCompanyProductPath(folder, productName);
            if (createDirectory)
            {
                Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, fileName);
        }
    }
}
