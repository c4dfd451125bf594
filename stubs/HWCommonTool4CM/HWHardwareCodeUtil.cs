// Stand-in for the maker's library HWCommonTool4CM: the code that identifies this machine.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace HWCommonTool.CommonUtil
{
    public static class HWHardwareCodeUtil
    {
        /// <summary>
        /// Under a FIPS policy the .NET Framework throws when MD5 is created unless this switch is
        /// off; it must be set before the first hash.
        /// </summary>
        public static void DisableFips()
        {
            AppContext.SetSwitch("Switch.System.Security.Cryptography.UseLegacyFipsThrow", false);
        }

        /// <summary>
        /// MD5 of Windows' MachineGuid (the machine's name where there is none), as 32 upper-case
        /// hex digits, so the same machine always gives the same code.
        /// </summary>
        public static string getHardwareCode()
        {
            string identity = Environment.MachineName;
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                identity = key?.GetValue("MachineGuid") as string ?? identity;
            }
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(identity));
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }
    }
}
