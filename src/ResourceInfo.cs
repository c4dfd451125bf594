/*
 * Holds the relative paths of the title and background images, shared through one lazily created
 * instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace HWClientInstall
{
    /// <summary>
    /// 资源管理 存储资源图片路径
    /// </summary>
    public class ResourceInfo
    {
        static ResourceInfo m_resourceInfo;
        /// <summary>
        /// 顶部名称图片
        /// </summary>
        public string imgTitlePath { get; set; }
        /// <summary>
        /// 底部背景图
        /// </summary>
        public string imgBackgroundPath { get; set; }

        public static ResourceInfo Ins
        {
            get
            {
                // The instance is created on the first read of Ins and reused after that.
                if (m_resourceInfo == null)
                {
                    m_resourceInfo = new ResourceInfo();
                }
                return m_resourceInfo;
            }
        }

        public ResourceInfo()
        {
            // Both paths are relative and point one folder up, into Image.
            imgTitlePath = @"../Image/zalrazo_title.png";
            imgBackgroundPath = @"../Image/zalrazo.png";
        }
    }
}
