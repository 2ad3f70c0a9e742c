/*
 * Starts the device SDK once per process, keeps the session handle and the device tables that
 * login fills, and sends status text to the UI through one static event that every instance
 * shares.
 */
using Config;
using ExamData;
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DrawPics;
using log4net;

namespace MergeDevSDK
{
    /// <summary> 合码器 </summary>
    public sealed partial class HikVideoServer
    {
        #region 静态构造函数
        static HikVideoServer()
        {
            // Runs once, before the first instance or static member is used; if it fails the
            // process exits, because no server can work without the SDK.
            if (!CHCNetSDK.NET_DVR_Init())
            {
                MessageBox.Show("合码器SDK初始化失败!请检查程序包含hik文件夹内文件的完整性!");
                log.Error("合码器SDK初始化失败!");
                System.Environment.Exit(0);
            }
        }
        #endregion

        /// <summary>
        /// -1 means not logged in; DynamicDecoding and PicUpload both log in lazily when they see
        /// it.
        /// </summary>
        private Int32 m_lUserID = -1;
        private CHCNetSDK.NET_DVR_MATRIX_ABILITY_V41 m_struDecAbility = new CHCNetSDK.NET_DVR_MATRIX_ABILITY_V41();//解码器能力集  
        private CHCNetSDK.NET_DVR_DISPLAYCFG m_struOutput = new CHCNetSDK.NET_DVR_DISPLAYCFG();//电视墙及各个通道相关参数  

        #region 外部UI更新用事件
        public static event EventHandler<UIUpdateEventArgs> UIUpdated;

        private void OnMessageAdded(UIUpdateEventArgs e)
        {
            // The sender is the target control value, not this instance, so subscribers cannot
            // tell servers apart except by the message text.
            UIUpdated?.Invoke(FormControlToUpdate.MessageBox, e);
        }

        private void OnListBoxItemUpdated(UIUpdateEventArgs e) 
        {
            UIUpdated?.Invoke(FormControlToUpdate.LogBox, e);
        }
        #endregion
    }
}
