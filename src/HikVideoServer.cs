/*
 * Drives one decoding device from a single background thread. Callers put decode requests and
 * picture uploads into two queues, and the thread drains them, taking one item from each per pass,
 * then sleeps on a reset event. Both kinds of work log in lazily while the session handle is -1,
 * and login fills the decoder abilities and the display table that later pick decode and display
 * channels. A picture upload encodes a bitmap to JPEG, sends it under a sequence number, then
 * overlays that sequence on a display window. Dispose drains both queues, stops and joins the
 * thread, then logs out.
 */
using Config;
using ExamData;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrawPics;
using log4net;

namespace MergeDevSDK
{
    public sealed partial class HikVideoServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(HikVideoServer));
        public UploadTraceInterval TraceInterval; //暂时不用
        public readonly string IP;
        private readonly int Port;
        private readonly string UserName;
        private readonly string Password;
        public readonly ulong VideoServerID;
        /// <summary>
        /// Keeps only the newest 50 pictures, so a slow device drops old frames instead of letting
        /// them pile up.
        /// </summary>
        public readonly PicToUploadStructConcurrentQueue UploadPicQueue;//只保留最后50个的ConcurrentQueue
        public readonly ConcurrentQueue<DynamicDecodingStruct> DynamicDecodingQueue;
        /// <summary> 线程重置事件, </summary>
        public readonly ManualResetEventSlim LoopThreadResetEvent;
        /// <summary>
        /// Only Dispose cancels it; the loop checks it once per wake-up, so an item already
        /// dequeued still finishes first.
        /// </summary>
        private readonly CancellationTokenSource cts;
        /// <summary> 循环线程, Dispose等它结束 </summary>
        private readonly Thread thread;

        #region 线程循环
        private void loopThread()
        {
            try
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    // Reset comes before the drain, so a Set that arrives while items are being
                    // handled leaves the event signalled and Wait returns at once; resetting after
                    // the drain could lose that wake-up and strand queued items.
                    LoopThreadResetEvent.Reset();
                    // Each pass takes at most one item from each queue, so a long run of uploads
                    // delays a decode request by no more than one upload.
                    while (!UploadPicQueue.IsEmpty || !DynamicDecodingQueue.IsEmpty)
                    {
                        dynamicDecodeLoop();
                        uploadPicLoop();
                    }
                    // Blocks until the event is set; Dispose sets it after cancelling, so the
                    // outer check then ends the loop.
                    LoopThreadResetEvent.Wait();
                }
            }
            catch (Exception e)
            {
                // Dispose disposes the event right after setting it, so a Reset or Wait that runs
                // later throws ObjectDisposedException; this is the normal shutdown path and ends
                // the thread quietly.
                if (e is ObjectDisposedException) return;
                // Any other failure shows two dialogs, is logged as fatal and ends the process,
                // because nothing on this device would be handled again once this thread has
                // stopped.
                MessageBox.Show(e.Message);
                MessageBox.Show(IP + "合码器线程崩溃,请检查电脑内存和网络配置并重启应用!");
                log.Fatal(IP + "合码器线程崩溃", e);
                System.Environment.Exit(0);
            }
        }

        private void dynamicDecodeLoop()
        {
            // TryDequeue returns false when the queue is empty, and then this pass does nothing.
            if (DynamicDecodingQueue.TryDequeue(out DynamicDecodingStruct dStruct))
            {
                try
                {
                    if (!Regex.IsMatch(dStruct.VideoSetting.IP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
                    {
                        // The log box index is the car number minus one minus that car's Shift,
                        // e.g. car 5 with Shift 2 gives index 2; all three outcomes use the same
                        // formula.
                        OnListBoxItemUpdated(new UIUpdateEventArgs($"{dStruct.CarSet}->调用{dStruct.ProjectType}视频未成功-ip错误",
                            (ushort)(dStruct.CarSet.Num - 1 - GlobalSettingArr.G_CarVideoSettingsArr[dStruct.CarSet.Num - 1].Shift)));
                        log.Error($"{dStruct.CarSet.Num}号车调用{dStruct.ProjectType}视频未成功-ip错误");
                    }
                    else if (!DynamicDecoding(dStruct.TargetWindowNum, dStruct.VideoSetting))
                    {
                        OnListBoxItemUpdated(new UIUpdateEventArgs($"{dStruct.CarSet}->调用{dStruct.ProjectType}视频未成功-错误码:{GetLastError()}",
                            (ushort)(dStruct.CarSet.Num - 1 - GlobalSettingArr.G_CarVideoSettingsArr[dStruct.CarSet.Num - 1].Shift)));
                        log.Error($"{dStruct.CarSet.Num}号车调用{dStruct.ProjectType}视频未成功--错误码:{GetLastError()}");
                    }
                    else
                    {
                        OnListBoxItemUpdated(new UIUpdateEventArgs($"{dStruct.CarSet}->调用{dStruct.ProjectType}视频成功",
                            (ushort)(dStruct.CarSet.Num - 1 - GlobalSettingArr.G_CarVideoSettingsArr[dStruct.CarSet.Num - 1].Shift)));
                    }
                }
                catch (Exception e)
                {
                    // Catching per item keeps one bad request from ending the loop thread.
                    OnMessageAdded(new UIUpdateEventArgs(IP + "合码器动态解码:  " + e.Message, true, true, 50));
                    log.Error(IP + "合码器动态解码异常", e);
                }
            }
        }

        private void uploadPicLoop()
        {
            if (UploadPicQueue.TryDequeue(out PicToUploadStruct ptStruct))
            {
                try
                {
                    // Exceptions are caught per item here too; PicUpload reports most failures
                    // itself and returns false, and that result is not checked.
                    PicUpload(ptStruct.DrawObj, ptStruct.outputDisChaIndex, ptStruct.outputPicWinIndex);
                }
                catch (Exception e)
                {
                    OnMessageAdded(new UIUpdateEventArgs(IP + "合码器上传图片:  " + e.Message, true, true, 50));
                    log.Error(IP + "合码器上传图片", e);
                }
            }
        }
        #endregion 

        #region 合码器通用操作
        private bool login()
        {
            CHCNetSDK.NET_DVR_DEVICEINFO_V40 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V40();
            CHCNetSDK.NET_DVR_USER_LOGIN_INFO struLogInfo = new CHCNetSDK.NET_DVR_USER_LOGIN_INFO();
            //IP address 
            struLogInfo.sDeviceAddress = new byte[129];
            // The arrays are sized to the fixed fields of the marshalled login structure and start
            // zeroed, so unused bytes stay zero after the copy.
            Array.Copy(Encoding.Default.GetBytes(IP), struLogInfo.sDeviceAddress, IP.Length);
            //user name 
            struLogInfo.sUserName = new byte[64]; 
            Array.Copy(Encoding.Default.GetBytes(UserName), struLogInfo.sUserName, Encoding.Default.GetByteCount(UserName));
            //user password 
            struLogInfo.sPassword = new byte[64]; 
            Array.Copy(Encoding.Default.GetBytes(Password), struLogInfo.sPassword, Encoding.Default.GetByteCount(Password));
            //sdk port 
            struLogInfo.wPort = Convert.ToUInt16(Port);
            //connect  
            m_lUserID = CHCNetSDK.NET_DVR_Login_V40(ref struLogInfo, ref DeviceInfo);
            // -1 is the failure value; m_lUserID stays -1, so the next decode or upload tries to
            // log in again.
            if (m_lUserID == -1)
            {
                uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'登录失败: 错误码:{1}", IP, iLastErr), true, true, 50));
                log.Error(string.Format("合码器'{0}'登录失败: 错误码:{1}", IP, iLastErr));
                return false;
            }
            //获取矩阵功能  
            Int32 nSize = Marshal.SizeOf(m_struDecAbility);
            IntPtr ptrStruIn = Marshal.AllocHGlobal(nSize);
            try
            {
                Marshal.StructureToPtr(m_struDecAbility,ptrStruIn,false);
                // Command 608 is sent with no input buffer and fills the decoder ability block;
                // its byStartChan later maps window numbers to decode channels.
                if (!CHCNetSDK.NET_DVR_GetDeviceAbility(m_lUserID, 608, IntPtr.Zero, 0, ptrStruIn, (uint)nSize))
                {
                    uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'解码器能力集失败: 错误码:{1}", IP, iLastErr), true, true, 50));
                    log.Error(string.Format("合码器'{0}'解码器能力集失败: 错误码:{1}", IP, iLastErr));
                    // Each failure after a successful login logs out and resets the handle to -1,
                    // so the session does not stay open and the next use retries from scratch.
                    CHCNetSDK.NET_DVR_Logout(m_lUserID);
                    m_lUserID = -1;
                    return false;
                }
                m_struDecAbility = (CHCNetSDK.NET_DVR_MATRIX_ABILITY_V41)Marshal.PtrToStructure(ptrStruIn, typeof(CHCNetSDK.NET_DVR_MATRIX_ABILITY_V41));
                // Exactly 8 DVI display channels are required, because PicUpload accepts display
                // indexes 0 to 7 and uses them to index struDisplayParam.
                if (m_struDecAbility.struDviInfo.byChanNums != 8)
                {
                    OnMessageAdded(new UIUpdateEventArgs("合码器'" + IP + "'显示通道不是8个DVI!!", true, true, 50));
                    log.Error("合码器'" + IP + "'显示通道不是8个DVI!!");
                    CHCNetSDK.NET_DVR_Logout(m_lUserID);
                    m_lUserID = -1;
                    return false;
                }
                //获取显示上墙参数
                Int32 nSizeOut = Marshal.SizeOf(m_struOutput);
                IntPtr ptrStruOut = Marshal.AllocHGlobal(nSizeOut);
                try
                {
                    Marshal.StructureToPtr(m_struOutput,ptrStruOut,false);
                    UInt32 dwReturn = 0;
                    // Command 1732 fills the wall display table; showPic later reads dwDisplayNo
                    // from it for each display index.
                    if (!CHCNetSDK.NET_DVR_GetDVRConfig(m_lUserID, 1732, 0, ptrStruOut, (uint)nSizeOut, ref dwReturn))
                    {
                        uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                        OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'获取电视墙相关参数失败: 错误码:{1}", IP, iLastErr), true, true, 50));
                        log.Error(string.Format("合码器'{0}'获取电视墙相关参数失败: 错误码:{1}", IP, iLastErr));
                        CHCNetSDK.NET_DVR_Logout(m_lUserID);
                        m_lUserID = -1;
                        return false;
                    }
                    m_struOutput = (CHCNetSDK.NET_DVR_DISPLAYCFG)Marshal.PtrToStructure(ptrStruOut, typeof(CHCNetSDK.NET_DVR_DISPLAYCFG));
                }
                finally
                {
                    // The inner buffer is freed before the outer one on every path, success or
                    // failure.
                    Marshal.FreeHGlobal(ptrStruOut);
                }
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(ptrStruIn);
            }
        }
        #endregion 

        #region 合码器解码方法  
        /// <summary>
        /// 合码器动态解码方法
        /// </summary>
        /// <param name="targetWindowNum"></param>
        /// <param name="videoSetting"></param>
        /// <returns></returns>
        public bool DynamicDecoding(uint targetWindowNum, VideoSetting videoSetting)
        {
            // The first request after construction, or after any failed login, opens the session.
            if (m_lUserID == -1)
            {
                if (!login())
                {
                    return false;
                }
            }
            //获取协议表  
            CHCNetSDK.NET_DVR_IPC_PROTO_LIST struProtoType = new CHCNetSDK.NET_DVR_IPC_PROTO_LIST();
            // The protocol list is fetched on every call; the setting's DevFacType indexes its
            // entries below.
            if (!CHCNetSDK.NET_DVR_GetIPCProtoList(m_lUserID, ref struProtoType))
            {
                uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'获取设备支持的IPC协议表失败: 错误码:{1}", IP, iLastErr), true, true, 50));
                log.Error(string.Format("合码器'{0}'获取设备支持的IPC协议表失败: 错误码:{1}", IP, iLastErr));
                return false;
            }
            // Window numbers start at 1 and are offset by the device's first decode channel: with
            // byStartChan 5, window 1 maps to channel 5 and window 3 to channel 7.
            uint decChanNum = targetWindowNum + m_struDecAbility.byStartChan - 1;
            //开启接入动态解码
            CHCNetSDK.NET_DVR_DEC_STREAM_DEV_EX cfg = new CHCNetSDK.NET_DVR_DEC_STREAM_DEV_EX();
            try
            {
                CHCNetSDK.NET_DVR_PU_STREAM_CFG_V41 struPlayArg = new CHCNetSDK.NET_DVR_PU_STREAM_CFG_V41();
                struPlayArg.dwSize = (uint)Marshal.SizeOf(struPlayArg);
                struPlayArg.byStreamMode = 1; //1- 动态解码   
                cfg.struDevChanInfo.byChanType = videoSetting.ChanType;
                // Channel type 2 identifies the source by stream ID; any other type uses the
                // channel number, written both as a 32-bit value and truncated to a byte.
                if (cfg.struDevChanInfo.byChanType == 2)
                {
                    cfg.struDevChanInfo.byStreamId = videoSetting.StreamID;
                }
                else
                {
                    cfg.struDevChanInfo.dwChannel = videoSetting.Channel;
                    cfg.struDevChanInfo.byChannel = (byte)videoSetting.Channel;
                }
                cfg.struDevChanInfo.byAddress = videoSetting.IP;
                cfg.struDevChanInfo.wDVRPort = videoSetting.Port;
                cfg.struDevChanInfo.byTransProtocol = videoSetting.TransProtocol;
                cfg.struDevChanInfo.byTransMode = videoSetting.TransMode;
                // DevFacType is an index into the device's protocol list, not a protocol code; the
                // device receives the code found at that position.
                cfg.struDevChanInfo.byFactoryType = (byte)struProtoType.struProto[videoSetting.DevFacType].dwType;
                cfg.struDevChanInfo.sUserName = videoSetting.UserName;
                cfg.struDevChanInfo.sPassword = videoSetting.Password;
                // Without a stream media server, byValid is 0 and the server fields keep their
                // defaults.
                if (videoSetting.UseStreamSever)
                {
                    cfg.struStreamMediaSvrCfg.byValid = 1;
                    cfg.struStreamMediaSvrCfg.byAddress = videoSetting.StreamIP;
                    cfg.struStreamMediaSvrCfg.wDevPort = videoSetting.StreamPort;
                    cfg.struStreamMediaSvrCfg.byTransmitType = videoSetting.StreamTransmitType;
                }
                else
                {
                    cfg.struStreamMediaSvrCfg.byValid = 0;
                }
                // cfg is written into a buffer sized for NET_DVR_DEC_STREAM_MODE and read back as
                // that type, which carries cfg's bytes into uDecStreamMode; the buffer is freed
                // right after.
                Int32 iStructSize = Marshal.SizeOf(typeof(CHCNetSDK.NET_DVR_DEC_STREAM_MODE));
                IntPtr ptrStreamMode = Marshal.AllocHGlobal(iStructSize);
                Marshal.StructureToPtr(cfg, ptrStreamMode, false);
                struPlayArg.uDecStreamMode = (CHCNetSDK.NET_DVR_DEC_STREAM_MODE)Marshal.PtrToStructure(ptrStreamMode, typeof(CHCNetSDK.NET_DVR_DEC_STREAM_MODE));
                Marshal.FreeHGlobal(ptrStreamMode);
                // The error code is read right after a failed start, before another SDK call can
                // replace it.
                if (!CHCNetSDK.NET_DVR_MatrixStartDynamic_V41(m_lUserID, decChanNum, ref struPlayArg))
                {
                    uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'解码通道{1}启动动态解码失败: 错误码:{2}", IP, targetWindowNum, iLastErr), true, true, 50));
                    log.Error(string.Format("合码器'{0}'解码通道{1}启动动态解码失败: 错误码:{2}", IP, targetWindowNum, iLastErr));
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is reported here, as the SDK's last error code says nothing of it.
                OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'解码通道{1}启动动态解码异常: {2}", IP, targetWindowNum, e.Message), true, true, 50));
                log.Error(string.Format("合码器'{0}'解码通道{1}启动动态解码异常", IP, targetWindowNum), e);
                return false;
            }
        }

        /// <summary>
        /// 动态解码合码器图片上传
        /// </summary>
        /// <param name="picByteArr"></param>
        /// <param name="picSequence"></param>
        /// <returns></returns>
        private bool uploading(byte[] picByteArr, byte picSequence)
        {
            // Type 46 opens an upload session with no file and no extra parameters; each picture
            // gets its own handle.
            int iUploadHandle = CHCNetSDK.NET_DVR_UploadFile_V40(m_lUserID, 46,
                IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero, 0);
            if (iUploadHandle == -1)
            {
                uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'图片上传链接开启失败: 错误码:{1}", IP, iLastErr), true, true, 50));
                log.Error(string.Format("合码器'{0}'图片上传链接开启失败: 错误码:{1}", IP, iLastErr));
                return false;
            }
            CHCNetSDK.NET_DVR_PICTURECFG PictureCfg = new CHCNetSDK.NET_DVR_PICTURECFG();
            PictureCfg.dwSize = (uint)Marshal.SizeOf(PictureCfg);//设置结构体的大小
            PictureCfg.byUseType = 4;//0：logo 1：logo背景 2：保留，3：点位底图，4：叠加图片 5：动态解码，轨迹 ，6：OSD 9:LOGO 10: 临时logo 12：公告牌 13: 排序轮播图片 14: 静态切换轮播图片 16: 图片订阅
            PictureCfg.bySequence = picSequence;//叠加图片序号
            // A fresh GUID in 32-hex-digit form names each picture, so repeated uploads to the
            // same sequence never reuse a name.
            PictureCfg.sPicName = Encoding.Default.GetBytes(Guid.NewGuid().ToString("N"));//图片名称
            int iPicCfgSize = Marshal.SizeOf(PictureCfg);
            // 非托管分配内存
            IntPtr lpInBuff = Marshal.AllocHGlobal(iPicCfgSize);
            try
            {
                CHCNetSDK.NET_DVR_SEND_PARAM_IN struSendParam = new CHCNetSDK.NET_DVR_SEND_PARAM_IN();
                try
                {
                    // The picture configuration is sent as append data along with the JPEG bytes;
                    // both unmanaged buffers must stay alive until UploadSend returns, so only the
                    // finally blocks free them.
                    Marshal.StructureToPtr(PictureCfg, lpInBuff, false);
                    struSendParam.pSendAppendData = lpInBuff;
                    struSendParam.dwSendAppendDataLen = (uint)iPicCfgSize;
                    // The bytes passed in are JPEG, since PicUpload encodes them that way.
                    struSendParam.byPicType = 1;
                    // JPEG gif
                    // 拷贝数据
                    //非托管地址分配内存
                    IntPtr ptrPicBuf = Marshal.AllocHGlobal(picByteArr.Length);
                    try
                    {
                        Marshal.Copy(picByteArr, 0, ptrPicBuf, picByteArr.Length);//复制图片数据
                        struSendParam.pSendData = ptrPicBuf;
                        //图片的长度
                        struSendParam.dwSendDataLen = (uint)picByteArr.Length;
                        int iRet = CHCNetSDK.NET_DVR_UploadSend(iUploadHandle, ref struSendParam, IntPtr.Zero);
                        // A negative result is a failure; the inner finally still frees the
                        // picture buffer and the outer one still closes the handle.
                        if (iRet < 0)
                        {
                            uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                            OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'图片序号'{1}'上传失败: 错误码:{2}", IP, picSequence, iLastErr), true, true, 50));
                            log.Error(string.Format("合码器'{0}'图片序号'{1}'上传失败: 错误码:{2}", IP, picSequence, iLastErr));
                            return false;
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(ptrPicBuf);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from marshalling or the send are reported with their own message;
                    // the outer finally still frees the config buffer and closes the handle.
                    OnMessageAdded(new UIUpdateEventArgs(e.Message,true,true,50));
                    log.Error(string.Format("合码器'{0}'图片序号'{1}'调用NET_DVR_UploadSend出异常", IP, picSequence), e);
                    return false;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(lpInBuff);
                //关闭链接可能会过快，导致"dwUploadType=4"图片没有完全发送，关闭上传链接时还没发成功呢。还是异步放到线程中执行吧
                closeUploadHandleAsync(iUploadHandle);
            }
            // True means the send call was accepted; completion is not awaited here, which is why
            // closing is deferred.
            return true;
        }

        private void closeUploadHandleAsync(int uploadHandle)
        {
            // Runs on the thread pool so the loop thread can move on; it polls the upload state
            // every 300 ms while it reads 2, and closes the handle as soon as it reads anything
            // else.
            Task.Run(() =>
            {
                while (true)
                {
                    if (CHCNetSDK.NET_DVR_GetUploadState(uploadHandle, out uint iProgress) == 2)
                    {
                        Thread.Sleep(300);
                        continue;
                    }
                    break;
                }
                // A close failure is reported but does not change the result uploading has already
                // returned.
                if (!CHCNetSDK.NET_DVR_UploadClose(uploadHandle))
                {
                    uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'关闭上传句柄'{1}'失败: 错误码:{2}", IP, uploadHandle, iLastErr), true, true, 50));
                    log.Error(string.Format("合码器'{0}'关闭上传句柄'{1}'失败: 错误码:{2}", IP, uploadHandle, iLastErr));
                }
            });
        }
        /// <summary>
        /// 图片显示到动态解码通道
        /// </summary>
        /// <param name="outputDisChaIndex">type byte</param>
        /// <param name="outputPicWinIndex">type byte</param>
        /// <param name="picSequence">type byte</param>
        /// <returns></returns>
        private bool showPic(byte outputDisChaIndex, byte outputPicWinIndex, byte picSequence)
        {
            // outputDisChaIndex selects an entry in the display table read at login; PicUpload
            // keeps it within 0 to 7.
            UInt32 dwOutputDev = m_struOutput.struDisplayParam[outputDisChaIndex].dwDisplayNo;//输出显示设备：[V100: 1--6]、[V200/300: 1--8] （指哪个解码块）
            // The channel parameter puts the display number in bits 16 to 23, the window number
            // plus one in the low bits and 0x01000000 on top: display 3, window 1 gives
            // 0x01030002.
            UInt32 dwTemp = (UInt32)(0x01000000 | (dwOutputDev << 16) | (outputPicWinIndex + 1));
            CHCNetSDK.NET_DVR_OUTPUT_PIC_CFG struPicCfg = new CHCNetSDK.NET_DVR_OUTPUT_PIC_CFG();//图片配置
            int iTempCfgSize = Marshal.SizeOf(struPicCfg);
            struPicCfg.dwSize = (uint)iTempCfgSize;
            struPicCfg.byEnable = 1;
            struPicCfg.byFlash = 0;
            struPicCfg.byTranslucent = 0;
            CHCNetSDK.NET_DVR_RECTCFG_EX struRectCfg = new CHCNetSDK.NET_DVR_RECTCFG_EX();
            // Window 0 sits at x 0 and window 1 at x 960; both use y 960 and a 960 by 960
            // rectangle, so the two overlays lie side by side.
            if (outputPicWinIndex == 0)
            {
                struRectCfg.dwXCoordinate = 0;
            }
            else
            {
                struRectCfg.dwXCoordinate = 960;
            }
            struRectCfg.dwYCoordinate = 960;
            struRectCfg.dwWidth = 960;
            struRectCfg.dwHeight = 960;
            struPicCfg.struRect = struRectCfg;
            // The overlay names the picture by the sequence number it was uploaded under, so the
            // upload has to happen first.
            struPicCfg.dwOutputPicNo = picSequence;
            IntPtr ptrTemp = Marshal.AllocHGlobal(iTempCfgSize);
            try
            {
                Marshal.StructureToPtr(struPicCfg,ptrTemp,false);
                // Command 9203 applies the overlay config to the packed channel value.
                if (!CHCNetSDK.NET_DVR_SetDVRConfig(m_lUserID, 9203, (Int32)dwTemp, ptrTemp, (uint)iTempCfgSize))
                {
                    uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    // Error code 29 is still logged but is not shown in the UI message box.
                    if (iLastErr != 29) 
                    {
                        OnMessageAdded(new UIUpdateEventArgs(string.Format("合码器'{0}'图片叠加到输出显示通道失败: 错误码:{1}", IP, iLastErr), true, true, 50));
                    }
                    log.Error(string.Format("合码器'{0}'图片叠加到输出显示通道失败: 错误码:{1}", IP, iLastErr));
                    return false;
                }
            }
            catch (Exception e)
            {
                OnMessageAdded(new UIUpdateEventArgs(e.Message,true,true,50));
                log.Error(string.Format("合码器'{0}'图片序号'{1}'调用NET_DVR_SetDVRConfig出异常", IP, picSequence), e);
                return false;
            }
            finally
            { 
                Marshal.FreeHGlobal(ptrTemp); 
            }
            return true;
        }

        #endregion 

        #region 合码器图片上传
        /// <summary> 合码器图片上传 </summary>
        private bool PicUpload(object drawObj, byte outputDisChaIndex, byte outputPicWinIndex)
        {
            // Same lazy login as DynamicDecoding; if it fails, this picture is lost, since it has
            // already left the queue.
            if(m_lUserID == -1)
            {
                if (!login())
                {
                    return false;
                }
            }
            // Only display indexes 0 to 7 and window indexes 0 and 1 are accepted, matching the
            // 8-DVI check at login; anything else is dropped without a message.
            if (!(outputDisChaIndex >= 0 && outputDisChaIndex <= 7 && outputPicWinIndex >= 0 && outputPicWinIndex <= 1))
            {
                return false;
            }
            byte[] picByteArr;
            Byte bySequence=0;
            Bitmap bitmap;
            if (outputPicWinIndex == 0)
            {
                // Each display channel owns two sequence numbers: window 0 gets the odd one and
                // window 1 the even one, e.g. index 0 uses 1 and 2, and index 7 uses 15 and 16.
                bySequence = (byte)((outputDisChaIndex + 1) * 2 - 1);//bySequence 值相应合码器第几个视频预览窗口 然后outputDisChaIndex就对应电脑屏幕第几个分割窗口的车组
                // Window 0 needs a student info drawer and window 1 a trace drawer; drawObj must
                // match the window index.
                var stuInfoDrawObj = drawObj as DrawStuInfoPics;
                bitmap = stuInfoDrawObj.GetStuInfoPic();
            }
            else
            {
                bySequence = (byte)((outputDisChaIndex + 1) * 2);
                var traceDrawObj = drawObj as DrawTracePics;
                // The trace drawer gets this server's bitmapCopy, which Dispose releases only
                // after the thread has been joined.
                bitmap = traceDrawObj.GetTracePic(bitmapCopy); 
            }

            try
            {
                using (System.IO.MemoryStream ms = new MemoryStream())
                {
                    //存储数据时出现过占用、GDI+中发生一般性错误 等问题，经查询网上资料，此方法存在较多问题。
                    //这种情况多出现与winform下控件的绘制。由于控件绘制在一个公共的画板上，要绘制自己的区域，就必须占用这个公共资源。这样就会造成一个冲突
                    //该方法为微软提供，经过测试发现较稳定
                    bitmap.Save(ms, ImageFormat.Jpeg); // 图片保存到 MemoryStream
                    // Encoding to JPEG first lets the bitmap be disposed before the slower upload.
                    picByteArr = ms.ToArray(); // 从 MemoryStream 获取字节数组
                }
            }
            catch (Exception e)
            {
                OnMessageAdded(new UIUpdateEventArgs(IP + "合码器产生轨迹或学员信息图片字节数组异常:  " + e.Message, true, true, 50));
                log.Error(IP + "合码器产生轨迹或学员信息图片字节数组异常", e);
                return false;
            }
            finally
            {
                // The bitmap is disposed whether or not encoding worked, so each call releases the
                // one it got from the drawer.
                bitmap.Dispose();
            }
            // Upload comes before the overlay because showPic refers to the sequence number the
            // device has just received.
            if (!uploading(picByteArr, bySequence))
            {
                return false;
            }
            if (!showPic(outputDisChaIndex, outputPicWinIndex, bySequence))
            {
                return false;
            }
            return true; 
        }
        #endregion

        /// <summary>  初始化,登录合码器 </summary>
        public HikVideoServer(string ip, int port, string userName, string password)
        {
            // IDs come from a static counter that each construction increments, so the first
            // server gets 0.
            VideoServerID = SDKStatic.VideoServerID++;
            IP = ip;
            Port = port;
            UserName = userName;
            Password = password;
            DynamicDecodingQueue = new ConcurrentQueue<DynamicDecodingStruct>();
            UploadPicQueue = new PicToUploadStructConcurrentQueue();
            LoopThreadResetEvent = new ManualResetEventSlim();
            cts = new CancellationTokenSource();
            // The thread is a background thread, so it does not keep the process alive; it starts
            // at once and waits on the event until work is queued and the event is set.
            thread = new Thread(loopThread)//创建线程
            {
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Forwards the SDK's error code, which is not stored per instance.
        /// </summary>
        public uint GetLastError() { return CHCNetSDK.NET_DVR_GetLastError(); }

        #region Disposed标记位
        private int _disposedFlag = 0;
        public bool IsDiposed// 线程安全地获取或设置标志位  
        {
            get
            {// 使用原子操作获取标志位  
                // CompareExchange with value and comparand both 1 writes only where 1 already is,
                // so it acts as an atomic read that never changes the flag.
                return Interlocked.CompareExchange(ref _disposedFlag, 1, 1) == 1;
            }

            set
            {
                if (value)
                {// 使用原子操作设置标志位为1  
                    // Each setter only flips the flag from the opposite state; setting a state the
                    // flag already holds does nothing.
                    Interlocked.CompareExchange(ref _disposedFlag, 1, 0);
                }
                else
                {// 使用原子操作设置标志位为0  
                    Interlocked.CompareExchange(ref _disposedFlag, 0, 1);
                }
            }
        }
        #endregion

        #region 内存管理
        /// <summary>
        /// 当前类中定义的非托管资源
        /// type: bitmapCopy(ref类型);
        /// </summary>
        private readonly BitmapCopy bitmapCopy = new BitmapCopy();

        /// <summary>
        /// 释放资源, 注销SDK, logout
        /// </summary>
        public void Dispose()
        {
            // Calls after the first do nothing, because the flag is set at the end.
            if (!IsDiposed)
            {
                // Pending work is thrown away first, so the loop thread ends after at most the
                // item it already holds.
                while (!DynamicDecodingQueue.IsEmpty)
                {
                    DynamicDecodingQueue.TryDequeue(out _);
                }
                while (!UploadPicQueue.IsEmpty)
                {
                    UploadPicQueue.TryDequeue(out _);
                }
                cts.Cancel();
                LoopThreadResetEvent.Set();//取消未执行障碍,让线程能执行完退出
                // Disposing the event right after Set can make the loop thread's next Reset or
                // Wait throw, and loopThread treats that as a normal exit.
                LoopThreadResetEvent.Dispose();
                // The loop thread ends the item in hand before the session is logged out.
                thread.Join();
                //Logout并不能关闭挂断视频,app程序退出后,视频断掉,难道要等合码器超时吗
                CHCNetSDK.NET_DVR_Logout(m_lUserID);
                // bitmapCopy is released only after Join, when no trace drawing can still use it.
                bitmapCopy.Dispose();
                IsDiposed = true;
            }
        }
        #endregion
    }
}
