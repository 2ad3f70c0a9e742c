namespace MergeDevSDK
{
    /// <summary>
    /// 待上传数据结构（传输缓存的数据)
    /// </summary>
    public struct PicToUploadStruct
    {
        /// <summary>
        /// 截图缓存数据
        /// </summary>
        public object DrawObj;

        /// <summary>
        /// 指定上传项目中放想截图的节点域名索引
        /// </summary>
        public byte outputDisChaIndex;

        /// <summary>
        /// 上传项目中放想截图的节点下的窗口号索引
        /// </summary>
        public byte outputPicWinIndex;
    }
}
