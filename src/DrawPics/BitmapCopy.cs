/*
 * Paints one white 960×960 bitmap a single time and hands out independent copies of it, so each
 * trace picture starts from a clean background.
 */
using System;
using System.Drawing;

namespace DrawPics
{
    /// <summary> 轨迹图底图:给出它的副本,轨迹图不必每次重画底图 </summary>
    public sealed class BitmapCopy : IDisposable
    {
        private readonly Bitmap background = new Bitmap(960, 960);

        public BitmapCopy()
        {
            using (Graphics g = Graphics.FromImage(background))
            {
                g.Clear(Color.White);
            }
        }

        /// <summary> 底图的新副本,由调用者释放 </summary>
        public Bitmap GetCopy()
        {
            return new Bitmap(background);
        }

        public void Dispose()
        {
            // After this call GetCopy throws, because the source bitmap is gone.
            background.Dispose();
        }
    }
}
