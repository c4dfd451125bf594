/*
 * Runs the update-server jobs end to end against ServedPackages. Each test's constructor fills it
 * with product 13 at 1.2.0 and 1.10.0 and product 2 at 9.2.0, and Dispose tears it down.
 * PreparAllInfos asks the server about each product and collects one InstallVersionInfo per
 * product, holding the newest or named version and the versions already installed. The same list
 * then passes in order through ApplyDownloadUrl, which must succeed first, then DownloadFiles with
 * its progress callback, then InstallVersionsAsync into a destination folder, and finally
 * reportInstallClient for each product.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HWCommonTool.CommonUtil;
using HWInstallProcess;
using HWInstallProcess.api.rest;
using Xunit;

namespace HWClientInstall.Tests
{
    /// <summary>
    /// The version query that FirstWindow, DownloadWindow and CheckNewVersionWindow rest on, and
    /// the install that follows it, against the stand-in update server.
    /// </summary>
    public class UpdateServerJobTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so every test starts from the same served
        /// packages.
        /// </summary>
        private readonly ServedPackages _site = new ServedPackages();

        public UpdateServerJobTests()
        {
            _site.Serve(13, "1.2.0");
            _site.Serve(13, "1.10.0");
            _site.Serve(2, "9.2.0");
        }

        public void Dispose()
        {
            _site.Dispose();
        }

        [Fact]
        public void Newest_served_versions_and_the_installed_one_are_found()
        {
            // A hand-installed 1.0.0 lets the test check that installed versions are found beside
            // the served ones.
            _site.InstallByHand(13, "1.0.0");
            List<InstallVersionInfo> infos = new List<InstallVersionInfo>();

            // The empty version asks for the newest one, and true includes every other product.
            Assert.True(InstallProcess.PreparAllInfos(13, "", true, infos));

            // Every other product is asked for too, and left out since the server lacks it.
            Assert.Equal(new[] { 2, 13 }, infos.Select(i => i._iProductId).OrderBy(i => i));
            // 1.10.0 must win over 1.2.0, which a text comparison of the names would pick instead.
            NewVersionInfo main = infos.Single(i => i._iProductId == 13)._newVersion;
            Assert.Equal(new object[] { "1.10.0", "DEC", "DEC 1.10.0", "修复问题", 2018, 2022 },
                new object[] { main._versionName, main._productName, main._applyTitle, main._applyContent, main._minRevitVersion, main._maxRevitVersion });
            Assert.Equal("1.0.0", Assert.Single(infos.Single(i => i._iProductId == 13)._localVersions)._version);
            // Product 2 was never installed, so it gets an empty list rather than null.
            Assert.Empty(infos.Single(i => i._iProductId == 2)._localVersions);
        }

        [Fact]
        public void Without_other_products_only_the_main_one_is_asked_for()
        {
            // Product 2 now offers 1.2.0 as well, so leaving it out shows the choice is by product
            // and not by version.
            _site.Serve(2, "1.2.0");
            List<InstallVersionInfo> infos = new List<InstallVersionInfo>();

            // Naming 1.2.0 returns that version instead of the newer 1.10.0.
            InstallProcess.PreparAllInfos(13, "1.2.0", false, infos);

            Assert.Equal("1.2.0", Assert.Single(infos)._newVersion._versionName);
        }

        [Fact]
        public async Task Served_packages_are_downloaded_installed_and_reported()
        {
            List<InstallVersionInfo> infos = new List<InstallVersionInfo>();
            InstallProcess.PreparAllInfos(13, "", true, infos);
            Assert.True(HWInstallNetService.ApplyDownloadUrl(infos));

            List<long[]> reports = new List<long[]>();
            TaskCompletionSource<bool> downloaded = new TaskCompletionSource<bool>();
            HWInstallNetService.DownloadFiles(infos, (all, size, totalSize, speed, remainTime) =>
            {
                // The lock keeps the list intact if progress is reported from more than one
                // thread.
                lock (reports)
                {
                    reports.Add(new[] { size, totalSize });
                }
                if (size == totalSize)
                {
                    downloaded.SetResult(true);
                }
            });
            // The 30-second delay bounds the wait; if it ends first, the assertion fails instead
            // of hanging.
            Assert.Same(downloaded.Task, await Task.WhenAny(downloaded.Task, Task.Delay(30000)));
            // Exactly one report reaches the total, and that total equals the summed file sizes of
            // both products.
            Assert.Equal(infos.Sum(i => i._newVersion._fileSize), Assert.Single(reports, r => r[0] == r[1])[1]);

            string destPath = Path.Combine(_site.Root, "dest");
            Assert.True(await HWInstallTool.InstallVersionsAsync(destPath, infos, true, false));

            // The program now finds the installed version as RunUpdate would.
            List<ClientVersionInfo> installed = new List<ClientVersionInfo>();
            InstallProcess.PreparInstallInfo(13, "", installed, new NewVersionInfo());
            Assert.Equal("1.10.0", Assert.Single(installed)._version);
            // The entry file's text being 1.10.0 shows that the package of that version is the one
            // installed.
            Assert.Equal("1.10.0", File.ReadAllText(installed[0]._entryDllPath));

            // The reports, as RunInstall sends them once its windows are closed.
            HWHardwareCodeUtil.DisableFips();
            // One hardware code is computed and reused for every report and for the expected log
            // line.
            string hardwareCode = HWHardwareCodeUtil.getHardwareCode();
            SoftPublishVersionRestProxy proxy = new SoftPublishVersionRestProxy();
            foreach (InstallVersionInfo info in infos)
            {
                proxy.reportInstallClient(info._iProductId, info._newVersion._versionName, hardwareCode);
            }
            // There are two lines, one per product in infos, each holding tab-separated type,
            // product, version and hardware code.
            string[] lines = File.ReadAllLines(Path.Combine(_site.PackagesDir, "reports.log"));
            Assert.Equal(2, lines.Length);
            Assert.Contains(lines, l => l.Contains("type=install\tproductId=13\tversion=1.10.0\thardwareCode=" + hardwareCode));
        }
    }
}
