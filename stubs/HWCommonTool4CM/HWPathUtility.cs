// Stand-in for the maker's library HWCommonTool4CM: the vendor's shared folders.
using System;
using System.IO;

namespace HWCommonTool.PathTool
{
    public static class HWPathUtility
    {
        /// <summary>
        /// CommonApplicationData\GaltaRiaProgram\config, shared by every user of the machine. The
        /// folder isn't created here; callers create it before they write into it.
        /// </summary>
        public static string GetCommonConfigDir()
        {
            string publicDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(publicDir, "GaltaRiaProgram", "config");
        }
    }
}
