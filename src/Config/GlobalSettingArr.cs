using ExamData;

namespace Config
{
    /// <summary> 全局设置,由使用本库的程序填写 </summary>
    public static class GlobalSettingArr
    {
        /// <summary> 各考车设置,下标为车号-1 </summary>
        public static CarVideoSettings[] G_CarVideoSettingsArr;
    }
}
