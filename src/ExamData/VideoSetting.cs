/*
 * Describes where and how a decoder pulls a camera stream: address, port, channel, transport,
 * protocol index and credentials, plus stream server fields.
 */
namespace ExamData
{
    /// <summary> 摄像头取流设置 </summary>
    public class VideoSetting
    {
        /// <summary>
        /// The tests expect a host name here, such as camera.local, to fail the decoding job with
        /// an ip error.
        /// </summary>
        public string IP { get; set; }
        public ushort Port { get; set; }
        /// <summary> 通道类型:0-普通通道,1-零通道,2-流ID </summary>
        public byte ChanType { get; set; }
        public string StreamID { get; set; }
        public uint Channel { get; set; }
        /// <summary> 0-TCP,1-UDP </summary>
        public byte TransProtocol { get; set; }
        /// <summary> 0-主码流,1-子码流 </summary>
        public byte TransMode { get; set; }
        /// <summary> 合码器协议表中的序号 </summary>
        public int DevFacType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseStreamSever { get; set; }
        public string StreamIP { get; set; }
        public ushort StreamPort { get; set; }
        public byte StreamTransmitType { get; set; }
    }
}
