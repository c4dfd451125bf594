// Stand-in for the maker's library HWInstallProcess4CM: the client of the update server. The
// requests are plain HTTP with the values in the query string; replies are "key=value" lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HWCommonTool.IniTool;
using HWCommonTool.PathTool;

namespace HWInstallProcess
{
    public static class XTPackageDownloadServerFactory
    {
        /// <summary>
        /// The host (and port) that every request goes to: at first the Domain key of Server.ini in
        /// the common config folder, else update-server.example.
        /// </summary>
        private static string _domainName = DefaultDomainName();

        private static string DefaultDomainName()
        {
            string iniPath = Path.Combine(HWPathUtility.GetCommonConfigDir(), "Server.ini");
            string domainName = IniTool.GetPrivateProfileString("Server", "Domain", iniPath);
            return domainName == "" ? "update-server.example" : domainName;
        }

        /// <summary>
        /// An empty name keeps the current host.
        /// </summary>
        public static void ConfigDomainName(string domainName)
        {
            if (!string.IsNullOrEmpty(domainName))
            {
                _domainName = domainName;
            }
        }

        /// <summary>
        /// Sends http://&lt;host&gt;/&lt;action&gt;?name=value&amp;... and returns the reply's text. nameValues
        /// alternates names and values; a refusal or an unreachable host throws WebException.
        /// </summary>
        internal static string Send(string method, string action, params object[] nameValues)
        {
            StringBuilder url = new StringBuilder("http://" + _domainName + "/" + action);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                url.Append(i == 0 ? '?' : '&').Append(nameValues[i]).Append('=').Append(Uri.EscapeDataString(Convert.ToString(nameValues[i + 1])));
            }
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return method == "POST" ? client.UploadString(url.ToString(), "") : client.DownloadString(url.ToString());
            }
        }
    }

    public static class HWInstallNetService
    {
        /// <summary>
        /// Asks for the product's newest version, or for requestVersion when it isn't empty. False
        /// when the server has no such version or can't be reached.
        /// </summary>
        public static bool ApplyForNewVersionFromServer(int productId, string requestVersion, string userId, NewVersionInfo newVersion)
        {
            Dictionary<string, string> reply = new Dictionary<string, string>();
            try
            {
                string text = XTPackageDownloadServerFactory.Send("GET", "version", "productId", productId, "version", requestVersion, "userId", userId);
                foreach (string line in text.Split('\n'))
                {
                    int equal = line.IndexOf('=');
                    if (equal > 0)
                    {
                        reply[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
                    }
                }
            }
            catch (WebException)
            {
                return false;
            }
            Func<string, string> value = key => reply.ContainsKey(key) ? reply[key] : "";
            long fileSize;
            int minRevitVersion, maxRevitVersion;
            long.TryParse(value("size"), out fileSize);
            int.TryParse(value("minRevit"), out minRevitVersion);
            int.TryParse(value("maxRevit"), out maxRevitVersion);
            newVersion._versionName = value("version");
            newVersion._productName = HWInstallTool.ValidProductInfo[productId].Item1;
            newVersion._applyTitle = value("title");
            newVersion._applyContent = value("content");
            newVersion._fileSize = fileSize;
            newVersion._applyFileHash = value("hash");
            newVersion._minRevitVersion = minRevitVersion;
            newVersion._maxRevitVersion = maxRevitVersion;
            return newVersion._versionName != "";
        }

        /// <summary>
        /// Fills each entry's download address. False when one is refused.
        /// </summary>
        public static bool ApplyDownloadUrl(List<InstallVersionInfo> infos)
        {
            try
            {
                foreach (InstallVersionInfo info in infos)
                {
                    info._newVersion._applyVersionUrl = XTPackageDownloadServerFactory.Send("GET", "url", "productId", info._iProductId, "version", info._newVersion._versionName).Trim();
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads each entry's address to a temporary zip in the background. progress gets
        /// (infos, downloaded, total, speed, remaining time) on the caller's SynchronizationContext,
        /// or on the background thread where there is none; total is the sum of the sizes and only
        /// the last report has downloaded equal to total. That report comes also when a download
        /// failed: the entry's zip path is then left empty, so its install fails.
        /// </summary>
        public static void DownloadFiles(List<InstallVersionInfo> infos, Action<List<InstallVersionInfo>, long, long, string, string> progress)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            long total = infos.Sum(p => p._newVersion._fileSize);
            Stopwatch watch = Stopwatch.StartNew();
            Action<long> report = downloaded =>
            {
                double bytesPerSecond = downloaded / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                string speed = (bytesPerSecond / 1024).ToString("F1") + "KB/s";
                string remainTime = TimeSpan.FromSeconds(Math.Round((total - downloaded) / Math.Max(bytesPerSecond, 1))).ToString();
                if (context == null)
                {
                    progress(infos, downloaded, total, speed, remainTime);
                }
                else
                {
                    context.Post(_ => progress(infos, downloaded, total, speed, remainTime), null);
                }
            };
            Task.Run(() =>
            {
                long downloaded = 0;
                long lastReport = 0;
                foreach (InstallVersionInfo info in infos)
                {
                    string zipPath = Path.Combine(Path.GetTempPath(), info._newVersion._productName + "_" + Guid.NewGuid() + ".zip");
                    try
                    {
                        using (WebResponse response = WebRequest.Create(info._newVersion._applyVersionUrl).GetResponse())
                        using (Stream input = response.GetResponseStream())
                        using (FileStream output = File.Create(zipPath))
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, read);
                                downloaded += read;
                                // At most five reports a second, and none that claims the end.
                                if (downloaded < total && watch.ElapsedMilliseconds - lastReport >= 200)
                                {
                                    lastReport = watch.ElapsedMilliseconds;
                                    report(downloaded);
                                }
                            }
                        }
                        info._newVersion._downloadZipLocalPath = zipPath;
                    }
                    catch (Exception)
                    {
                        info._newVersion._downloadZipLocalPath = "";
                    }
                }
                report(total);
            });
        }
    }
}
