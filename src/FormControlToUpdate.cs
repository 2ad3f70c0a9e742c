namespace MergeDevSDK
{
    /// <summary> 要更新的窗体控件 </summary>
    public enum FormControlToUpdate
    {
        MessageBox,
        LogBox
    }
}
