// Stand-in for the maker's library HWInstallProcess4CM: the reports of installs and updates.
namespace HWInstallProcess.api.rest
{
    /// <summary>
    /// Each report is one request to the update server; a failed one throws WebException.
    /// </summary>
    public class SoftPublishVersionRestProxy
    {
        public void reportInstallClient(int productId, string version, string hardwareCode)
        {
            XTPackageDownloadServerFactory.Send("POST", "report", "type", "install", "productId", productId, "version", version, "hardwareCode", hardwareCode);
        }

        public void reportUpdateClient(int productId, string userId, string version, string hardwareCode)
        {
            XTPackageDownloadServerFactory.Send("POST", "report", "type", "update", "productId", productId, "userId", userId, "version", version, "hardwareCode", hardwareCode);
        }
    }
}
