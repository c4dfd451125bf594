// Stand-in for the maker's library HWInstallProcess4CM: what the installer knows of one product.
using System.Collections.Generic;

namespace HWInstallProcess
{
    /// <summary>
    /// One installed version of a product.
    /// </summary>
    public class ClientVersionInfo
    {
        /// <summary>
        /// The folder that holds the entry dll and version.ini.
        /// </summary>
        public string _rootPath;
        public string _entryDllPath;
        public string _version;
    }

    /// <summary>
    /// The version to install, from the update server or from an embedded package.
    /// </summary>
    public class NewVersionInfo
    {
        public string _versionName;
        public string _productName;
        public string _applyTitle;
        public string _applyContent;
        public string _applyFileKey;
        public string _applyFileHash;
        public string _applyVersionUrl;
        public long _fileSize;
        /// <summary>
        /// The package zip on this machine, once downloaded or extracted.
        /// </summary>
        public string _downloadZipLocalPath;
        public string _installDestPath;
        public int _minRevitVersion;
        public int _maxRevitVersion;
    }

    public class InstallVersionInfo
    {
        public int _iProductId;
        public NewVersionInfo _newVersion = new NewVersionInfo();
        public List<ClientVersionInfo> _localVersions = new List<ClientVersionInfo>();

        public InstallVersionInfo(int productId)
        {
            _iProductId = productId;
        }
    }

    public static class HWInstallConst
    {
        public enum ProductEnum
        {
            /// <summary>
            /// The framework that the other products share.
            /// </summary>
            framwork = 1
        }
    }
}
