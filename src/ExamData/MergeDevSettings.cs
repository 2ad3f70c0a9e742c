/*
 * Connection details of one decoder; SDKStatic.AddSDKQueue takes a list of these.
 */
namespace ExamData
{
    /// <summary> 合码器设置 </summary>
    public class MergeDevSettings
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
