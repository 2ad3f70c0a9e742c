using System;
using System.Runtime.InteropServices;

namespace MergeDevSDK
{
    /// <summary> 设备信息 </summary>
    public partial class CHCNetSDK
    {
        /// <summary> 网络硬盘录像机解码器视频源配置  </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct tagVEDIOPLATLOG
        {
            /// <summary> 查询条件 0-全部有解码器的网络视频矩阵，2-序列号，3-录像机设备IP地址   </summary>
            public byte bySearchCondition;
            /// <summary> 从1开始，已登录DVR通道序号   </summary> 
            public byte byDevSequence;
            /// <summary> 录像机序列号  </summary> 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48, ArraySubType = UnmanagedType.I1)]
            public byte[] sSerialNumber;
            /// <summary> 网卡的物理地址  </summary> 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.I1)]
            public byte[] byMacAddr;
        }

        /// <summary> 设备参数设置 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct tagCAMERAPARAMCFG
        {
            /// <summary>
            /// Field order and the SizeConst of each array fix the native layout, so reordering or
            /// resizing any field moves every later offset. The reserved tail is 20 uints, which is
            /// 80 bytes.
            /// </summary>
            public uint dwSize;

            //22 (0x16) 图像画面参数
            /// <summary> 字节25,电力线频率0-50hz 1-60hz </summary> 
            public uint dwPowerLineFrequencyMode;
            /// <summary> 字节26,白平衡模式 </summary> 
            public uint dwWhiteBalanceMode;

            /// <summary> 字节27,红色增益 </summary> 
            public uint dwWhiteBalanceModeRGain;
            /// <summary> 字节28,蓝色增益  </summary> 
            public uint dwWhiteBalanceModeBGain;
            /// <summary> 字节29,曝光模式  </summary> 
            public uint dwExposureMode;
            /// <summary> 字节30,曝光预设值 </summary> 
            public uint dwExposureSet;
            /// <summary> 字节31,曝光时间设置 </summary> 
            public uint dwExposureUserSet;
            /// <summary> 字节32,曝光目标亮度 </summary> 
            public uint dwExposureTarget;
            /// <summary> 字节33,光圈模式 </summary> 
            public uint dwIrisMode;
            /// <summary> 字节34,增益级别 </summary> 
            public uint dwGainLevel;
            /// <summary> 字节35,亮度级别 </summary> 
            public uint dwBrightnessLevel;
            /// <summary> 字节36,对比度级别  </summary> 
            public uint dwContrastLevel;
            /// <summary> 字节37,锐度级别 </summary> 
            public uint dwSharpnessLevel;
            /// <summary> 字节38,饱和度级别  </summary> 
            public uint dwSaturationLevel;
            /// <summary> 字节39,色度级别  </summary> 
            public uint dwHueLevel;

            //20 (0x14) 补光灯相关参数
            /// <summary> 字节40,Gamma 校正是否启用  </summary> 
            public uint dwGammaCorrectionEnabled;
            /// <summary> 字节41,Gamma 校正级别  </summary> 
            public uint dwGammaCorrectionLevel;
            /// <summary> 字节42,宽动态是否启用  </summary> 
            public uint dwWDREnabled;
            /// <summary> 字节43,宽动态级别1  </summary> 
            public uint dwWDRLevel1;
            /// <summary> 字节44,宽动态级别2  </summary> 
            public uint dwWDRLevel2;
            /// <summary> 字节45,宽动态对比度 </summary> 
            public uint dwWDRContrastLevel;
            /// <summary> 字节46,白天/夜晚切换模式 </summary> 
            public uint dwDayNightFilterType;
            /// <summary> 字节47,切换计划是否启用 </summary> 
            public uint dwSwitchScheduleEnabled;
            /// <summary> 字节48,白天/夜晚切换定时的起始时间 </summary> 
            public uint dwBeginTime;
            /// <summary> 字节49,白天/夜晚切换定时的结束时间 </summary> 
            public uint dwEndTime;
            /// <summary> 字节50,白天切换到夜晚的灵敏度 </summary> 
            public uint dwDayToNightFilterLevel;
            /// <summary> 字节51,夜晚切换到白天的灵敏度 </summary> 
            public uint dwNightToDayFilterLevel;
            /// <summary> 字节52,白天/夜晚切换时间 </summary> 
            public uint dwDayNightFilterTime;
            /// <summary> 字节53,背光补偿模式  </summary> 
            public uint dwBacklightMode;

            /// <summary> 字节54,区域背光补偿区域X坐标 </summary> 
            public uint dwPositionX1;
            /// <summary> 字节55,区域背光补偿区域Y坐标 </summary> 
            public uint dwPositionY1;
            /// <summary> 字节56,区域背光补偿区域X坐标 </summary> 
            public uint dwPositionX2;
            /// <summary> 字节57,区域背光补偿区域Y坐标 </summary> 
            public uint dwPositionY2;

            /// <summary> 字节58,传统背光补偿等级 </summary> 
            public uint dwBacklightLevel;
            /// <summary> 字节59,数字降噪模式 </summary> 
            public uint dwDigitalNoiseRemoveEnable;
            /// <summary> 字节60,数字降噪等级 </summary> 
            public uint dwDigitalNoiseRemoveLevel;
            /// <summary> 字节61,镜像模式 </summary> 
            public uint dwMirror;

            //12(0xc)  画面参数（数字变倍）
            /// <summary> 字节62,数字变倍倍数 </summary> 
            public uint dwDigitalZoom;

            //4(0x4)  坏点检测
            /// <summary> 字节63,坏点检测 </summary> 
            public uint dwDeadPixelDetect;
            /// <summary> 保留字节  </summary> 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.U4)]
            public uint[] dwRes;
        }

        /// <summary>
        /// Region values are scaled into the 0–255 range rather than given in pixels. Keep the
        /// fields sequential so the 16 reserved bytes stay at the end.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct tagIMAGEREGION
        {
            public uint dwSize;
            //字节4,扫描区域起始点X坐标（缩放到0~255区间内）
            public UInt16 wImageRegionTopLeftX;
            //字节6,扫描区域起始点Y坐标（缩放到0~255区间内）
            public UInt16 wImageRegionTopLeftY;
            //字节8,扫描区域宽度（缩放到0~255区间内）
            public UInt16 wImageRegionWidth;
            //字节10,扫描区域高度（缩放到0~255区间内）
            public UInt16 wImageRegionHeight;
            /// <summary> 保留字节  </summary> 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I1)]
            public byte[] byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct tagIMAGEPARAM
        {
            /// <summary>
            /// The schedule array must hold exactly 28 entries before marshalling. A ByValArray
            /// that is shorter than its SizeConst makes StructureToPtr throw.
            /// </summary>
            public uint dwSize;
            /// <summary> 图像参数时间段结构数组  </summary> 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28, ArraySubType = UnmanagedType.Struct)]
            public tagIMAGESUBPARAM[] struImageParamSched;
            /// <summary> 保留区域   </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I1)]
            public Byte[] byRes;//[16]
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct tagIMAGESUBPARAM
        {
            /// <summary>
            /// Each schedule entry is a time span followed by three level bytes and 9 reserved
            /// bytes. Its size is multiplied by 28 inside tagIMAGEPARAM.
            /// </summary>
            public NET_DVR_SCHEDTIME struImageStatusTime;
            ///字节5 图像增强等级 0-关闭，1-低，2-中，3-高  
            public byte byImageEnhancementLevel;
            ///字节6 3D数字降噪  
            public byte byImageDenoiseLevel;
            /// byImageStableEnable  [char 7]  图像稳像使能：0-不支持，1-开启，2-关闭  
            public byte byImageStableEnable;
            /// byRes  保留 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9, ArraySubType = UnmanagedType.I1)]
            public byte[] byRes;//[9]
        }
    }
}
