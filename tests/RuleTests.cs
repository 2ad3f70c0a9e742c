/*
 * Checks two rules without a decoder: DynamicDecodingStruct equality and hash code follow only the
 * target window and camera, and the upload queue keeps only its newest 50 entries.
 */
using ExamData;
using MergeDevSDK;
using System.Linq;
using Xunit;

namespace MergeDevSDK.Tests
{
    /// <summary> Rules that need no decoder. </summary>
    public class RuleTests
    {
        [Fact]
        public void DynamicDecodingStruct_EqualityIgnoresProjectTypeAndCar()
        {
            var camera = new VideoSetting { IP = "127.0.0.2" };
            var a = new DynamicDecodingStruct { TargetWindowNum = 1, VideoSetting = camera, ProjectType = "起步", CarSet = new CarVideoSettings { Num = 1 } };
            // a and b differ only in ProjectType and CarSet, so equality that compared either
            // field would fail here.
            var b = new DynamicDecodingStruct { TargetWindowNum = 1, VideoSetting = camera, ProjectType = "靠边停车", CarSet = new CarVideoSettings { Num = 2 } };
            // The asserts expect this assignment to copy b, so changing the window leaves b at
            // window 1.
            var otherWindow = b;
            otherWindow.TargetWindowNum = 2;

            Assert.True(a == b);
            Assert.False(a != b);
            Assert.True(a.Equals((object)b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(b != otherWindow);
            Assert.False(b == otherWindow);
            Assert.False(a.Equals(null));
        }

        [Fact]
        public void UploadQueue_KeepsOnlyTheNewest50()
        {
            var queue = new PicToUploadStructConcurrentQueue();
            // Entries 0 to 59 go in, and dropping the oldest ten leaves 10 first and 59 last.
            for (byte i = 0; i < 60; i++)
            {
                queue.Enqueue(new PicToUploadStruct { outputDisChaIndex = i });
            }

            Assert.Equal(50, queue.Count);
            Assert.Equal(10, queue.First().outputDisChaIndex);
            Assert.Equal(59, queue.Last().outputDisChaIndex);
        }
    }
}
