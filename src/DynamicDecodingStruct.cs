/*
 * Holds the settings for one real-time decoding target and gives it value equality. Two instances
 * are equal when their window number and video setting match. The hash code is built from the same
 * two fields, so it agrees with Equals.
 */
using ExamData;
using System;
using System.Collections.Generic;

namespace MergeDevSDK
{
    /// <summary>
    /// 实时解码结构体
    /// </summary>
    public struct DynamicDecodingStruct : IEquatable<DynamicDecodingStruct>
    {
        /// <summary>
        /// 目标窗口号
        /// </summary>
        public UInt32 TargetWindowNum;
        /// <summary>
        /// 视频设置
        /// </summary>
        public VideoSetting VideoSetting;
        /// <summary>
        /// 项目类型
        /// </summary>
        public string ProjectType;
        public CarVideoSettings CarSet;
        #region 重写
        public override bool Equals(object obj)
        {
            // Null and boxed values of any other type give false.
            return obj is DynamicDecodingStruct && Equals((DynamicDecodingStruct)obj);
        }
        public bool Equals(DynamicDecodingStruct other)
        {
            // ProjectType and CarSet take no part, so instances that differ only in those compare
            // equal.
            return TargetWindowNum == other.TargetWindowNum && EqualityComparer<VideoSetting>.Default.Equals(VideoSetting, other.VideoSetting);
        }
        public override int GetHashCode()
        {
            int hashCode = -1790541796;
            // Each step multiplies the running value by a fixed constant before adding the next
            // field's hash, so the order of the fields changes the result.
            hashCode = hashCode * -1521134295 + TargetWindowNum.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<VideoSetting>.Default.GetHashCode(VideoSetting);
            return hashCode;
        }
        public static bool operator ==(DynamicDecodingStruct left, DynamicDecodingStruct right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(DynamicDecodingStruct left, DynamicDecodingStruct right)
        {
            return !(left == right);
        }
        #endregion
    }
}
