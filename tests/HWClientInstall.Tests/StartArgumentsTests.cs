/*
 * Checks how the start arguments choose the program's mode and fill its out values, and how
 * version strings become comparable numbers. Both Mode helpers wrap GetExeMode and drop the
 * outputs a test does not check. For an uninstall start, the product id comes back as the
 * uninstall id, and the helper moves it into productId so that every mode reads the same way.
 */
using HWClientInstall;
using Xunit;

// The tests share the program's static state, the update server's address and Revit's add-in
// folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HWClientInstall.Tests
{
    public class StartArgumentsTests
    {
        private static InstallProcess.ExeType Mode(out int productId, out string server, out string userId, params string[] args)
        {
            string curVersion, maxVersion, smallVersion;
            int silent, uninstallId, processId;
            InstallProcess.ExeType type = InstallProcess.GetExeMode(args, out productId, out curVersion, out maxVersion, out silent,
                out uninstallId, out server, out userId, out smallVersion, out processId);
            if (type == InstallProcess.ExeType.eUninstall)
            {
                productId = uninstallId;
            }
            return type;
        }

        private static InstallProcess.ExeType Mode(params string[] args)
        {
            int productId;
            string server, userId;
            return Mode(out productId, out server, out userId, args);
        }

        [Fact]
        public void Each_mode_is_chosen_by_its_arguments()
        {
            int productId;
            string server, userId;
            // No arguments at all are treated like an explicit install.
            Assert.Equal(InstallProcess.ExeType.eInstall, Mode());
            Assert.Equal(InstallProcess.ExeType.eInstall, Mode("install"));
            // For update, the second argument is the product id, the sixth is the server and the
            // seventh is the user id.
            Assert.Equal(InstallProcess.ExeType.eUpdate, Mode(out productId, out server, out userId, "update", "13", "1.0.0", "2.0.0", "1", "127.0.0.1:8080", "u1"));
            Assert.Equal(new object[] { 13, "127.0.0.1:8080", "u1" }, new object[] { productId, server, userId });
            // A patchupdate start has no server argument, so its user id is the sixth argument.
            Assert.Equal(InstallProcess.ExeType.ePatchUpdate, Mode(out productId, out server, out userId, "patchupdate", "2", "1.0.0", "20210407", "42", "u2"));
            Assert.Equal(new object[] { 2, "u2" }, new object[] { productId, userId });
            Assert.Equal(InstallProcess.ExeType.eUninstall, Mode(out productId, out server, out userId, "uninstall", "5"));
            Assert.Equal(5, productId);
        }

        [Theory]
        [InlineData("update", "13", "1.0.0", "2.0.0", "0", "server")]
        [InlineData("update", "x", "1.0.0", "2.0.0", "0", "server", "u")]
        [InlineData("update", "99", "1.0.0", "2.0.0", "0", "server", "u")]
        [InlineData("update", "13", "", "2.0.0", "0", "server", "u")]
        [InlineData("update", "13", "1.0.0", "", "0", "server", "u")]
        [InlineData("patchupdate", "13", "1.0.0", "20210407", "42")]
        [InlineData("patchupdate", "99", "1.0.0", "20210407", "42", "u")]
        [InlineData("patchupdate", "13", "1.0.0", "", "42", "u")]
        [InlineData("uninstall")]
        [InlineData("uninstall", "x")]
        public void Refused_forms_give_eOther(params string[] args)
        {
            Assert.Equal(InstallProcess.ExeType.eOther, Mode(args));
        }

        [Fact]
        public void Empty_server_or_user_id_gives_the_defaults()
        {
            int productId;
            string server, userId;
            // Empty strings, unlike missing arguments, are accepted and replaced by default
            // values.
            Mode(out productId, out server, out userId, "update", "13", "1.0.0", "2.0.0", "0", "", "");
            Assert.Equal(new[] { "update-server.example", "youke" }, new[] { server, userId });
            Mode(out productId, out server, out userId, "patchupdate", "13", "1.0.0", "20210407", "42", "");
            Assert.Equal("youke", userId);
        }

        [Fact]
        public void Version_numbers_weigh_three_parts()
        {
            // Major, minor and patch are weighted by 1000000, 1000 and 1, so 1.2.3 gives 1000000 +
            // 2000 + 3 = 1002003.
            Assert.Equal(1002003, GetVersion.GetVersionNum("1.2.3"));
            // A two-part version gives 0 rather than a partial value.
            Assert.Equal(0, GetVersion.GetVersionNum("1.2"));
            // A part that is not a number counts as 0, so 1.x.3 gives 1000000 + 0 + 3.
            Assert.Equal(1000003, GetVersion.GetVersionNum("1.x.3"));
            // A minor or patch part of 10 or more stays below the next higher part.
            Assert.True(GetVersion.GetVersionNum("1.10.0") < GetVersion.GetVersionNum("2.0.0"));
            // 1.2.10 gives 1002010 and 1.3.0 gives 1003000, so a part below 1000 never overtakes
            // the next higher part.
            Assert.True(GetVersion.GetVersionNum("1.2.10") < GetVersion.GetVersionNum("1.3.0"));
        }
    }
}
