/*
 * Declares P/Invoke entry points into the HCNetSDK native library and the sequential-layout
 * structs they exchange. Calls follow the SDK's session order: NET_DVR_Init once, then
 * NET_DVR_Login_V40 for a user ID that every configuration, decoding and upload call takes, then
 * NET_DVR_Logout to end the session. A failure shows as false or -1, and NET_DVR_GetLastError
 * gives the detail. The runtime marshals structs passed by ref, while calls that take IntPtr
 * buffers leave allocation, copying to and from the struct, and freeing to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace MergeDevSDK
{
    /// <summary> SDK接口与合码器用到的结构体(布局同HCNetSDK.h) </summary>
    public partial class CHCNetSDK
    {
        /// <summary> Windows程序随带hik文件夹;Mono下由MergeDevSDK.dll.config映射到替身库 </summary>
        private const string DllName = @"hik\HCNetSDK.dll";

        /// <summary>
        /// Called once before any other entry point here; the SDK cannot be used until it returns
        /// true.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_Init();
        /// <summary>
        /// Returns the user ID that later calls take as lUserID, or -1 when login fails; on success
        /// the device fills lpDeviceInfo.
        /// </summary>
        [DllImport(DllName)] public static extern int NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo);
        [DllImport(DllName)] public static extern bool NET_DVR_Logout(int lUserID);
        /// <summary>
        /// Read directly after the failing call, before another SDK call replaces the code; the
        /// tests show code 1 for a refused login.
        /// </summary>
        [DllImport(DllName)] public static extern uint NET_DVR_GetLastError();
        /// <summary>
        /// Both buffers are unmanaged memory that the caller allocates and frees; the result is
        /// read back with Marshal.PtrToStructure into a struct such as NET_DVR_MATRIX_ABILITY_V41.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_GetDeviceAbility(int lUserID, uint dwAbilityType, IntPtr pInBuf, uint dwInLength, IntPtr pOutBuf, uint dwOutLength);
        /// <summary>
        /// lpOutBuffer must hold dwOutBufferSize bytes; lpBytesReturned reports how many of them
        /// the device wrote.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned);
        /// <summary>
        /// Uses the same command and channel numbering as NET_DVR_GetDVRConfig, with the struct
        /// copied into lpInBuffer beforehand.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_SetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpInBuffer, uint dwInBufferSize);
        /// <summary>
        /// The struct goes by ref, so the runtime marshals its 50 inline entries in both
        /// directions.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_GetIPCProtoList(int lUserID, ref NET_DVR_IPC_PROTO_LIST lpProtoList);
        /// <summary>
        /// Starts decoding on one decode channel of the device, from the source that lpDynamicInfo
        /// describes.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_MatrixStartDynamic_V41(int lUserID, uint dwDecChanNum, ref NET_DVR_PU_STREAM_CFG_V41 lpDynamicInfo);
        /// <summary>
        /// Opens an upload session; the handle it returns is what NET_DVR_UploadSend,
        /// NET_DVR_GetUploadState and NET_DVR_UploadClose take, and -1 means the session did not
        /// open.
        /// </summary>
        [DllImport(DllName)] public static extern int NET_DVR_UploadFile_V40(int lUserID, uint dwUploadType, IntPtr lpInBuffer, uint dwInBufferSize, IntPtr sFileName, IntPtr lpOutBuffer, uint dwOutBufferSize);
        [DllImport(DllName)] public static extern int NET_DVR_UploadSend(int lUploadHandle, ref NET_DVR_SEND_PARAM_IN pstruSendParamIN, IntPtr lpOutBuffer);
        [DllImport(DllName)] public static extern int NET_DVR_GetUploadState(int lUploadHandle, out uint pProgress);
        /// <summary>
        /// Ends the session; the handle is not used after this.
        /// </summary>
        [DllImport(DllName)] public static extern bool NET_DVR_UploadClose(int lUploadHandle);

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_SCHEDTIME
        {
            public byte byStartHour;
            public byte byStartMin;
            public byte byStopHour;
            public byte byStopMin;
        }

        /// <summary> 登录参数 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_USER_LOGIN_INFO
        {
            /// <summary>
            /// Text goes in as bytes: the caller encodes the address, user name and password and
            /// pads them with zeros to exactly 129, 64 and 64 bytes, because a shorter array makes
            /// marshaling throw.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 129)]
            public byte[] sDeviceAddress;
            public byte byUseTransport;
            public ushort wPort;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] sUserName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] sPassword;
            /// <summary>
            /// The two pointer-sized fields make the marshaled size depend on bitness: 416 bytes in
            /// a 64-bit process and 400 in a 32-bit one.
            /// </summary>
            public IntPtr cbLoginResult;
            public IntPtr pUser;
            /// <summary>
            /// By default a bool field marshals as a 4-byte Win32 BOOL, not as a single byte.
            /// </summary>
            public bool bUseAsynLogin;
            public byte byProxyType;
            public byte byUseUTCTime;
            public byte byLoginMode;
            public byte byHttps;
            public int iProxyID;
            public byte byVerifyMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 119)]
            public byte[] byRes3;
        }

        /// <summary>
        /// Embedded first in NET_DVR_DEVICEINFO_V40, so any change here shifts every V40 field
        /// after it; this layout marshals to 80 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V30
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] sSerialNumber;
            public byte byAlarmInPortNum;
            public byte byAlarmOutPortNum;
            public byte byDiskNum;
            public byte byDVRType;
            public byte byChanNum;
            public byte byStartChan;
            public byte byAudioChanNum;
            public byte byIPChanNum;
            public byte byZeroChanNum;
            public byte byMainProto;
            public byte bySubProto;
            public byte bySupport;
            public byte bySupport1;
            public byte bySupport2;
            public ushort wDevType;
            public byte bySupport3;
            public byte byMultiStreamProto;
            public byte byStartDChan;
            public byte byStartDTalkChan;
            public byte byHighDChanNum;
            public byte bySupport4;
            public byte byLanguageType;
            public byte byVoiceInChanNum;
            public byte byStartVoiceInChanNo;
            public byte bySupport5;
            public byte bySupport6;
            public byte byMirrorChanNum;
            public ushort wStartMirrorChanNo;
            public byte bySupport7;
            public byte byRes2;
        }

        /// <summary> 登录返回的设备信息 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V40
        {
            /// <summary>
            /// V40 totals 344 bytes: 80 for the V30 block, then flags and counters, with byRes2
            /// starting at offset 106.
            /// </summary>
            public NET_DVR_DEVICEINFO_V30 struDeviceV30;
            public byte bySupportLock;
            public byte byRetryLoginTime;
            public byte byPasswordLevel;
            public byte byProxyType;
            public uint dwSurplusLockTime;
            public byte byCharEncodeType;
            public byte bySupportDev5;
            public byte bySupport;
            public byte byLoginMode;
            public uint dwOEMCode;
            public int iResidualValidity;
            public byte byResidualValidity;
            public byte bySingleStartDTalkChan;
            public byte bySingleDTalkChanNums;
            public byte byPassWordResetLevel;
            public byte bySupportStreamEncrypt;
            public byte byMarketType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 238)]
            public byte[] byRes2;
        }

        /// <summary> 显示通道信息 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DISPINFO
        {
            public byte byChanNums;
            public byte byStartChan;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] byRes;
            /// <summary>
            /// ArraySubType U4 stores 32 four-byte values inline, which makes the struct 1 + 1 + 2
            /// + 128 = 132 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U4)]
            public uint[] dwSupportResolution;
        }

        /// <summary> 显示通道画面分割模式 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DISPWINDOWMODE
        {
            public byte byDispChanType;
            public byte byDispChanSeq;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] byRes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] byDispMode;
        }

        /// <summary> 大屏拼接信息 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_SCREENINFO
        {
            public byte bySupportBigScreenNums;
            public byte byStartBigScreenNum;
            public byte byMaxScreenX;
            public byte byMaxScreenY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] byRes;
        }

        /// <summary> 解码器能力集(608) </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_MATRIX_ABILITY_V41
        {
            /// <summary>
            /// Marshals to 1184 bytes: 12 header bytes, four 132-byte NET_DVR_DISPINFO blocks, 32
            /// window modes of 16 bytes each, 12 bytes of screen info and 120 trailing bytes.
            /// </summary>
            public uint dwSize;
            public byte byDspNums;
            public byte byDecChanNums;
            public byte byStartChan;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] byRes1;
            public NET_DVR_DISPINFO struVgaInfo;
            public NET_DVR_DISPINFO struBncInfo;
            public NET_DVR_DISPINFO struHdmiInfo;
            public NET_DVR_DISPINFO struDviInfo;
            /// <summary>
            /// With ByValArray, an array of structs is laid out inline one element after another,
            /// not as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public NET_DVR_DISPWINDOWMODE[] struDispMode;
            public NET_DVR_SCREENINFO struBigScreenInfo;
            public byte bySupportAutoReboot;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 119)]
            public byte[] byRes2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DISPLAYPARAM
        {
            public uint dwDisplayNo;
            public byte byDispChanType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] byRes;
        }

        /// <summary> 显示输出参数(1732) </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DISPLAYCFG
        {
            /// <summary>
            /// Marshals to 4 + 512 × 16 + 128 = 8324 bytes, since each NET_DVR_DISPLAYPARAM is 4 +
            /// 1 + 11 bytes.
            /// </summary>
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public NET_DVR_DISPLAYPARAM[] struDisplayParam;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PROTO_TYPE
        {
            public uint dwType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] byDescribe;
        }

        /// <summary> 设备支持的IPC协议表 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPC_PROTO_LIST
        {
            public uint dwSize;
            /// <summary>
            /// Only the first dwProtoNum of the 50 entries count. VideoSetting.DevFacType indexes
            /// them, and the tests expect index 3 to fail when three are listed.
            /// </summary>
            public uint dwProtoNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public NET_DVR_PROTO_TYPE[] struProto;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] byRes;
        }

        /// <summary> 流媒体服务器 </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct NET_DVR_STREAM_MEDIA_SERVER_CFG
        {
            public byte byValid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] byRes1;
            /// <summary>
            /// ByValTStr with CharSet.Ansi copies the string as ANSI bytes into a fixed field and
            /// truncates it so that a terminating zero fits, here at most 63 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string byAddress;
            public ushort wDevPort;
            public byte byTransmitType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] byRes2;
        }

        /// <summary> 前端设备通道 </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct NET_DVR_DEV_CHAN_INFO_EX
        {
            public byte byChanType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string byStreamId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] byRes1;
            /// <summary>
            /// dwChannel falls at offset 36 (1 + 32 + 3), which is already a 4-byte boundary, so
            /// the sequential layout adds no padding before it.
            /// </summary>
            public uint dwChannel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] byRes2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string byAddress;
            public ushort wDVRPort;
            public byte byChannel;
            public byte byTransProtocol;
            public byte byTransMode;
            public byte byFactoryType;
            public byte byDeviceType;
            public byte byDispChan;
            public byte bySubDispChan;
            public byte byResolution;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] byRes;
            /// <summary>
            /// These two fields keep at most 31 and 15 characters; longer text is cut when
            /// marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string sUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string sPassword;
        }

        /// <summary> 通过IP或域名取流 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEC_STREAM_DEV_EX
        {
            /// <summary>
            /// 76 bytes of stream-server config plus 188 of channel info make 264, which fits in
            /// the 300-byte NET_DVR_DEC_STREAM_MODE.
            /// </summary>
            public NET_DVR_STREAM_MEDIA_SERVER_CFG struStreamMediaSvrCfg;
            public NET_DVR_DEV_CHAN_INFO_EX struDevChanInfo;
        }

        /// <summary> 取流信息(头文件中的联合体,300字节) </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEC_STREAM_MODE
        {
            /// <summary>
            /// C# has no union here, so a payload such as NET_DVR_DEC_STREAM_DEV_EX reaches the
            /// device only as its marshaled bytes copied into this array, which must be 300 long.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
            public byte[] byRes;
        }

        /// <summary> 动态解码参数 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PU_STREAM_CFG_V41
        {
            /// <summary>
            /// Marshals to 4 + 1 + 3 + 300 + 64 = 372 bytes.
            /// </summary>
            public uint dwSize;
            public byte byStreamMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] byRes1;
            public NET_DVR_DEC_STREAM_MODE uDecStreamMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byRes2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_BASEMAP_CFG
        {
            public byte byScreenIndex;
            public byte byMapNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] res;
            public ushort wSourWidth;
            public ushort wSourHeight;
        }

        /// <summary> 上传图片的参数 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PICTURECFG
        {
            /// <summary>
            /// Marshals to 80 bytes: 8 header bytes, an 8-byte NET_DVR_BASEMAP_CFG, the 32-byte
            /// name, dwVideoWall, four flag bytes and 24 reserved bytes.
            /// </summary>
            public uint dwSize;
            public byte byUseType;
            public byte bySequence;
            public byte byOverlayEnabled;
            public byte byRes;
            public NET_DVR_BASEMAP_CFG struBasemapCfg;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] sPicName;
            public uint dwVideoWall;
            public byte byFlash;
            public byte byTranslucent;
            public byte byShowEnabled;
            public byte byPictureType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] byRes2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME_V30
        {
            /// <summary>
            /// Twelve bytes: wYear, six single bytes, wMilliSec at offset 8, then the two signed
            /// offsets.
            /// </summary>
            public ushort wYear;
            public byte byMonth;
            public byte byDay;
            public byte byHour;
            public byte byMinute;
            public byte bySecond;
            public byte byISO8601;
            public ushort wMilliSec;
            /// <summary>
            /// sbyte lets the time-zone offset be negative.
            /// </summary>
            public sbyte cTimeDifferenceH;
            public sbyte cTimeDifferenceM;
        }

        /// <summary> 上传发送的数据 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_SEND_PARAM_IN
        {
            /// <summary>
            /// pSendData points at unmanaged memory of dwSendDataLen bytes that must stay valid
            /// until NET_DVR_UploadSend returns, so managed image bytes have to be copied or pinned
            /// first.
            /// </summary>
            public IntPtr pSendData;
            public uint dwSendDataLen;
            public NET_DVR_TIME_V30 struTime;
            public byte byPicType;
            public byte byPicURL;
            public byte byUploadModeling;
            public byte byRes1;
            public uint dwPicMangeNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] sPicName;
            public uint dwPicDisplayTime;
            /// <summary>
            /// Follows the same rule as pSendData, with its own length in dwSendAppendDataLen.
            /// </summary>
            public IntPtr pSendAppendData;
            public uint dwSendAppendDataLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
            public byte[] byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_RECTCFG_EX
        {
            public uint dwXCoordinate;
            public uint dwYCoordinate;
            public uint dwWidth;
            public uint dwHeight;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] byRes;
        }

        /// <summary> 输出口图片(9203) </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_OUTPUT_PIC_CFG
        {
            /// <summary>
            /// Marshals to 68 bytes: 12 header bytes, the 20-byte NET_DVR_RECTCFG_EX, four flag
            /// bytes, dwOutputPicWinNo and 28 reserved bytes.
            /// </summary>
            public uint dwSize;
            public uint dwOutputPicNo;
            public byte byEnable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] byRes1;
            public NET_DVR_RECTCFG_EX struRect;
            public byte byFlash;
            public byte byTranslucent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] byRes2;
            public uint dwOutputPicWinNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            public byte[] byRes3;
        }
    }
}
