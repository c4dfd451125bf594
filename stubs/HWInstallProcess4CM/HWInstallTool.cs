// Stand-in for the maker's library HWInstallProcess4CM: products, Revit's add-in folders, and
// the install and removal of a product's versions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using HWCommonTool.Autodesk.RevitAddIns;
using HWCommonTool.IniTool;

namespace HWInstallProcess
{
    public static class HWInstallTool
    {
        /// <summary>
        /// The products that can be installed, by id. Item1 is the product's name, which also names
        /// its manifest (&lt;name&gt;.addin), its entry dll (&lt;name&gt;.dll) and its install folders.
        /// </summary>
        public static readonly Dictionary<int, Tuple<string>> ValidProductInfo = new Dictionary<int, Tuple<string>>
        {
            { (int)HWInstallConst.ProductEnum.framwork, Tuple.Create("Framework") },
            { 2, Tuple.Create("AEC") },
            { 3, Tuple.Create("MEP") },
            { 5, Tuple.Create("CST") },
            // The desktop product: its folder holds HWBuildingMaster.exe.
            { 6, Tuple.Create("BuildingMaster") },
            { 8, Tuple.Create("PC") },
            { 9, Tuple.Create("CC") },
            { 13, Tuple.Create("DEC") },
            { 15, Tuple.Create("ST") },
        };

        private const string BuildingMasterProcessName = "HWBuildingMaster";

        /// <summary>
        /// The year folders, e.g. ...\Addins\2020, of CommonApplicationData\Autodesk\Revit\Addins.
        /// </summary>
        private static List<string> GetAddinYearDirectories()
        {
            string publicDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string addinDir = Path.Combine(publicDir, "Autodesk", "Revit", "Addins");
            if (!Directory.Exists(addinDir))
            {
                return new List<string>();
            }
            return Directory.GetDirectories(addinDir).Where(d => GetYear(d) > 0).ToList();
        }

        private static int GetYear(string yearDir)
        {
            int year;
            return int.TryParse(Path.GetFileName(yearDir), out year) ? year : 0;
        }

        private static string GetManifestName(int productId)
        {
            return ValidProductInfo[productId].Item1 + ".addin";
        }

        public static bool IsHaveAddinDirectory()
        {
            return GetAddinYearDirectories().Count > 0;
        }

        public static bool IsInstallRevit()
        {
            return RevitProductUtility.GetAllInstalledRevitProducts().Count > 0;
        }

        public static bool IsRevitRunning()
        {
            return Process.GetProcessesByName("Revit").Length > 0;
        }

        /// <summary>
        /// Ends every running HWBuildingMaster.exe; one that can't be ended is left running.
        /// </summary>
        public static void TryStopOldBuildMasterProcess()
        {
            foreach (Process process in Process.GetProcessesByName(BuildingMasterProcessName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds one entry per installed version of the product, found through its manifests in the
        /// year folders; a version registered for several years is added once. Manifests that
        /// can't be read are passed over.
        /// </summary>
        public static void CheckLocalOldVersion_ByAddinFile(int productId, List<ClientVersionInfo> versions)
        {
            foreach (string yearDir in GetAddinYearDirectories())
            {
                string manifestPath = Path.Combine(yearDir, GetManifestName(productId));
                if (!File.Exists(manifestPath))
                {
                    continue;
                }
                string entryDllPath;
                try
                {
                    entryDllPath = XDocument.Load(manifestPath).Descendants("Assembly").Select(e => e.Value.Trim()).FirstOrDefault();
                }
                catch (XmlException)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(entryDllPath))
                {
                    continue;
                }
                string rootPath = Path.GetDirectoryName(entryDllPath);
                if (versions.Exists(v => v._rootPath == rootPath))
                {
                    continue;
                }
                versions.Add(new ClientVersionInfo
                {
                    _rootPath = rootPath,
                    _entryDllPath = entryDllPath,
                    _version = IniTool.GetPrivateProfileString("VersionInfo", "Version", Path.Combine(rootPath, "version.ini"))
                });
            }
        }

        /// <summary>
        /// Installs each entry's downloaded package into destPath\&lt;name&gt;_&lt;version&gt;, writes its
        /// version.ini and registers it in every existing year folder of its Revit range. With
        /// bOverwrite an earlier copy of that folder is replaced, else the entry fails; with
        /// bRemoveOldVersions the entry's other local versions are deleted once it is installed.
        /// True when every entry is installed.
        /// </summary>
        public static Task<bool> InstallVersionsAsync(string destPath, List<InstallVersionInfo> infos, bool bOverwrite, bool bRemoveOldVersions)
        {
            return Task.Run(() =>
            {
                bool bAllInstalled = true;
                foreach (InstallVersionInfo info in infos)
                {
                    bAllInstalled &= InstallVersion(destPath, info, bOverwrite, bRemoveOldVersions);
                }
                return bAllInstalled;
            });
        }

        private static bool InstallVersion(string destPath, InstallVersionInfo info, bool bOverwrite, bool bRemoveOldVersions)
        {
            NewVersionInfo newVersion = info._newVersion;
            if (!File.Exists(newVersion._downloadZipLocalPath))
            {
                return false;
            }
            string name = ValidProductInfo[info._iProductId].Item1;
            string rootPath = Path.Combine(destPath, name + "_" + newVersion._versionName);
            try
            {
                if (Directory.Exists(rootPath))
                {
                    if (!bOverwrite)
                    {
                        return false;
                    }
                    Directory.Delete(rootPath, true);
                }
                ZipFile.ExtractToDirectory(newVersion._downloadZipLocalPath, rootPath);
                IniTool.WritePrivateProfileString("VersionInfo", "Version", newVersion._versionName, Path.Combine(rootPath, "version.ini"));

                XDocument manifest = new XDocument(
                    new XElement("RevitAddIns",
                        new XElement("AddIn", new XAttribute("Type", "Application"),
                            new XElement("Name", name),
                            new XElement("Assembly", Path.Combine(rootPath, name + ".dll")))));
                foreach (string yearDir in GetAddinYearDirectories())
                {
                    int year = GetYear(yearDir);
                    if (year >= newVersion._minRevitVersion && year <= newVersion._maxRevitVersion)
                    {
                        manifest.Save(Path.Combine(yearDir, GetManifestName(info._iProductId)));
                    }
                }

                if (bRemoveOldVersions)
                {
                    foreach (ClientVersionInfo oldVersion in info._localVersions.Where(v => v._rootPath != rootPath && Directory.Exists(v._rootPath)))
                    {
                        Directory.Delete(oldVersion._rootPath, true);
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the product's manifests from every year folder and deletes each installed
        /// version's folder. False when something could not be removed.
        /// </summary>
        public static bool UninstallProduct(int productId)
        {
            List<ClientVersionInfo> versions = new List<ClientVersionInfo>();
            CheckLocalOldVersion_ByAddinFile(productId, versions);
            try
            {
                foreach (string yearDir in GetAddinYearDirectories())
                {
                    File.Delete(Path.Combine(yearDir, GetManifestName(productId)));
                }
                foreach (ClientVersionInfo version in versions.Where(v => Directory.Exists(v._rootPath)))
                {
                    Directory.Delete(version._rootPath, true);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the folder and, on Windows, lets Everyone change it, so that every user's
        /// installer and add-ins can write there.
        /// </summary>
        public static void CreateDirectoryWithFullControl(string path)
        {
            DirectoryInfo directory = Directory.CreateDirectory(path);
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            DirectorySecurity security = directory.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            directory.SetAccessControl(security);
        }
    }
}
