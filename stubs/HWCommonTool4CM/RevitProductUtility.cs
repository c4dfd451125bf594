// Stand-in for the maker's library HWCommonTool4CM: the Revit versions installed on this machine.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace HWCommonTool.Autodesk.RevitAddIns
{
    public class RevitProduct
    {
        /// <summary>
        /// The uninstall entry's DisplayName, e.g. "Autodesk Revit 2019".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The folder that holds Revit.exe.
        /// </summary>
        public string InstallLocation { get; set; }
    }

    public static class RevitProductUtility
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// One product per uninstall entry named "Autodesk Revit &lt;year&gt;..." that has an install
        /// location; content libraries and language packs are other entries and are left out.
        /// </summary>
        public static List<RevitProduct> GetAllInstalledRevitProducts()
        {
            List<RevitProduct> products = new List<RevitProduct>();
            using (RegistryKey uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                {
                    return products;
                }
                foreach (string subKeyName in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(subKeyName))
                    {
                        string name = entry?.GetValue("DisplayName") as string;
                        string location = entry?.GetValue("InstallLocation") as string;
                        if (name != null && Regex.IsMatch(name, @"^Autodesk Revit \d{4}\b") && !string.IsNullOrEmpty(location))
                        {
                            products.Add(new RevitProduct { Name = name, InstallLocation = location });
                        }
                    }
                }
            }
            return products;
        }
    }
}
