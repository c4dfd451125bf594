/*
 * Checks two jobs that work only on local files: applying patch archives from the patchUpdate
 * folder beside the running program, and copying the program as uninstall.exe into the shared
 * install folder. Each test notes what already existed, calls one static job, checks the files it
 * leaves, and then puts the folders and version.ini back as they were.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HWCommonTool.IniTool;
using Xunit;

namespace HWClientInstall.Tests
{
    /// <summary>
    /// The jobs that work on this machine's files alone.
    /// </summary>
    public class LocalJobTests
    {
        [Fact]
        public void Newer_patches_are_applied_in_order_and_recorded()
        {
            // Beside the running program, as ApplyPatch looks for them.
            string installPath = Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName;
            string patchDir = Path.Combine(installPath, "patchUpdate");
            string patchedFile = Path.Combine(installPath, "hwclientinstall_patch_test.txt");
            string versionIni = Path.Combine(installPath, "version.ini");
            // These are saved so that the finally block can restore the machine whether or not the
            // folder and version.ini existed before.
            bool bPatchDirExisted = Directory.Exists(patchDir);
            string oldVersionIni = File.Exists(versionIni) ? File.ReadAllText(versionIni) : null;
            // Against the small version 20210401, only 20210402 and 20210405 are newer. 20210301
            // is older, and patch_20210409 lacks the version-name form, so the test expects both
            // to be left alone.
            string[] names = { "3.1.1.20210405", "3.1.1.20210402", "3.1.1.20210301", "patch_20210409" };
            Directory.CreateDirectory(patchDir);
            foreach (string name in names)
            {
                // Each archive holds the same file, with the archive's name as its text, so the
                // final text shows which patch was applied last.
                ServedPackages.MakeZip(Path.Combine(patchDir, name + ".zip"), Path.GetFileName(patchedFile), name);
            }
            try
            {
                InstallProgram.RunPatchUpdate("", 13, "3.1.1", "20210401", 0, "u1");

                // The text 20210405 means 20210402 was applied first and then overwritten; the
                // reverse order would leave 20210402.
                Assert.Equal("3.1.1.20210405", File.ReadAllText(patchedFile));
                // Applied archives are removed. Filtering on the test's own names ignores any
                // other zip already in the folder.
                Assert.Equal(new[] { "3.1.1.20210301.zip", "patch_20210409.zip" },
                    Directory.GetFiles(patchDir, "*.zip").Select(Path.GetFileName).Where(names.Select(n => n + ".zip").Contains).OrderBy(n => n));
                Assert.Equal("20210405", IniTool.GetPrivateProfileString("VersionInfo", "SmallVersion", versionIni));
            }
            finally
            {
                foreach (string name in names)
                {
                    File.Delete(Path.Combine(patchDir, name + ".zip"));
                }
                // The folder is removed only if the test created it.
                if (!bPatchDirExisted)
                {
                    Directory.Delete(patchDir);
                }
                File.Delete(patchedFile);
                if (oldVersionIni == null)
                {
                    File.Delete(versionIni);
                }
                else
                {
                    File.WriteAllText(versionIni, oldVersionIni);
                }
            }
        }

        [Fact]
        public void The_uninstaller_copy_is_left_in_the_install_folder()
        {
            string installDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\GaltaRiaProgram\install";
            string uninstallPath = Path.Combine(installDir, "uninstall.exe");
            bool bInstallDirExisted = Directory.Exists(installDir);
            // Removing any earlier copy first means the assertion proves that the job wrote a new
            // one.
            if (File.Exists(uninstallPath))
            {
                File.Delete(uninstallPath);
            }

            InstallProcess.CopySelfToAppDirectory();

            Assert.True(File.Exists(uninstallPath));
            if (bInstallDirExisted)
            {
                File.Delete(uninstallPath);
            }
            else
            {
                // The whole folder goes only when the test made it.
                Directory.Delete(installDir, true);
            }
        }
    }
}
