/*
 * Turns a dotted version string into one integer so that versions can be compared numerically; on
 * bad input it returns 0, and on an exception it also logs the error.
 */
using System;
using System.Linq;

namespace HWClientInstall
{
    public class GetVersion
    {
        public static int GetVersionNum(string strVersion)
        {
            // A null string makes Split throw, which lands in the catch and yields 0.
            try
            {
                string[] ary = strVersion.Split('.');
                // Fewer than three parts gives 0, and any parts after the third are ignored.
                if (ary.Count() < 3)
                {
                    return 0;
                }

                int v1 = 0, v2 = 0, v3 = 0;
                int.TryParse(ary[0], out v1);
                int.TryParse(ary[1], out v2);
                int.TryParse(ary[2], out v3);

                // Unparsable parts count as 0; each part below 1000 keeps the order. Example: "1.2.3"
                // gives 1002003.
                return v1 * 1000000 + v2 * 1000 + v3;
            }
            catch (Exception ex)
            {
                LogTool.WriteExceptionLog("将字符串版本号转为数字进行比较 GetVersionNum 出现异常：" + ex.Message);
                return 0;
            }
        }
    }
}
