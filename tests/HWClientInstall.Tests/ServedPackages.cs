using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HWInstallProcess;
using UpdateServer;

namespace HWClientInstall.Tests
{
    /// <summary>
    /// A packages folder served by the stand-in update server on a free loopback port, the client
    /// pointed at it, and Revit's 2020 add-in folder. Dispose removes what was made, with every
    /// product's manifest in that year folder.
    /// </summary>
    public sealed class ServedPackages : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "hwtest_" + Guid.NewGuid().ToString("N"));
        public readonly string PackagesDir;
        public readonly string AddinYearDir;
        private readonly string _createdAddinDir;
        private readonly PackageServer _server;

        public ServedPackages()
        {
            PackagesDir = Path.Combine(Root, "packages");
            Directory.CreateDirectory(PackagesDir);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new PackageServer(PackagesDir, port);
            // As Program.Main does, so that no proxy stands between.
            WebRequest.DefaultWebProxy = null;
            XTPackageDownloadServerFactory.ConfigDomainName("127.0.0.1:" + port);

            string publicDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            AddinYearDir = Path.Combine(publicDir, "Autodesk", "Revit", "Addins", "2020");
            for (string dir = AddinYearDir; !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
            {
                _createdAddinDir = dir;
            }
            Directory.CreateDirectory(AddinYearDir);
        }

        /// <summary>
        /// Serves productId/version.zip, holding the product's entry dll, with its notes.
        /// </summary>
        public void Serve(int productId, string version)
        {
            string productDir = Path.Combine(PackagesDir, productId.ToString());
            string name = HWInstallTool.ValidProductInfo[productId].Item1;
            Directory.CreateDirectory(productDir);
            MakeZip(Path.Combine(productDir, version + ".zip"), name + ".dll", version);
            File.WriteAllText(Path.Combine(productDir, version + ".txt"), "title=" + name + " " + version + "\ncontent=修复问题\nminRevit=2018\nmaxRevit=2022\n");
        }

        /// <summary>
        /// An installed version as an earlier install leaves it: its folder with version.ini, and
        /// its manifest in the year folder.
        /// </summary>
        public void InstallByHand(int productId, string version)
        {
            string name = HWInstallTool.ValidProductInfo[productId].Item1;
            string rootPath = Path.Combine(Root, name + "_" + version);
            Directory.CreateDirectory(rootPath);
            File.WriteAllText(Path.Combine(rootPath, "version.ini"), "[VersionInfo]\nVersion=" + version + "\n");
            File.WriteAllText(Path.Combine(AddinYearDir, name + ".addin"),
                "<RevitAddIns><AddIn Type=\"Application\"><Assembly>" + Path.Combine(rootPath, name + ".dll") + "</Assembly></AddIn></RevitAddIns>");
        }

        public static void MakeZip(string zipPath, string entryName, string content)
        {
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entryName).Open(), Encoding.UTF8))
            {
                writer.Write(content);
            }
        }

        public void Dispose()
        {
            _server.Dispose();
            foreach (Tuple<string> product in HWInstallTool.ValidProductInfo.Values)
            {
                File.Delete(Path.Combine(AddinYearDir, product.Item1 + ".addin"));
            }
            if (_createdAddinDir != null)
            {
                Directory.Delete(_createdAddinDir, true);
            }
            Directory.Delete(Root, true);
        }
    }
}
