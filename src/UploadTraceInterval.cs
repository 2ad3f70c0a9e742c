namespace MergeDevSDK
{
    /// <summary>
    /// 4G上传轨迹定时器间隔结构类
    /// </summary>
    public struct UploadTraceInterval
    {
        /// <summary>
        /// 设备所负责的车辆数
        /// </summary>
        public int carNumOfThisDev;

        /// <summary>
        /// 发送4g轨迹时间间隔
        /// </summary>
        public int IntervalTime;
    }
}
