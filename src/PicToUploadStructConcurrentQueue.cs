/*
 * Queues pictures for upload and drops the oldest after each Enqueue until at most 50 remain, so
 * the 51st add removes the first.
 */
using DrawPics;

namespace MergeDevSDK
{
    /// <summary> 可以设定内部队列的大小 </summary>
    public class PicToUploadStructConcurrentQueue : System.Collections.Concurrent.ConcurrentQueue<PicToUploadStruct>
    {
        /// <summary> 入列:可转成栈队列,只保留最后50个 </summary>
        public new void Enqueue(PicToUploadStruct obj)
        {
            base.Enqueue(obj);
            // The cap holds only for calls made through this type, since Enqueue hides the base
            // method rather than overriding it.
            while (Count > 50)
            {
                TryDequeue(out _);
            }
        }
    }
}
