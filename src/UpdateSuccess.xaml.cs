using System.Windows;
using HWInstallProcess;

namespace HWClientInstall
{
    /// <summary>
    /// Tells that the product was upgraded to the version in _allInstallInfos. RunUpdate ignores
    /// its result.
    /// </summary>
    public partial class UpdateSuccess : FramelessWindow
    {
        public UpdateSuccess(int productId)
        {
            InitializeComponent();
            InstallVersionInfo info = InstallProgram._allInstallInfos.Find(p => p._iProductId == productId);
            MessageText.Text = HWInstallTool.ValidProductInfo[productId].Item1 + "已成功升级到V" + info._newVersion._versionName + "，请重启Revit后生效！";
        }
    }
}
