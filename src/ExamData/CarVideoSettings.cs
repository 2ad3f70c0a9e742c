namespace ExamData
{
    /// <summary> 考车视频设置 </summary>
    public class CarVideoSettings
    {
        /// <summary> 车号,从1开始 </summary>
        public int Num { get; set; }
        /// <summary> 日志列表行号的偏移 </summary>
        public int Shift { get; set; }

        public override string ToString()
        {
            return $"{Num}号车";
        }
    }
}
