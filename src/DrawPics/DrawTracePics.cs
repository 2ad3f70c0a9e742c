/*
 * Draws a red 6-pixel polyline through the given points on a copy of a BitmapCopy background, and
 * returns that copy for the caller to dispose.
 */
using System.Drawing;

namespace DrawPics
{
    /// <summary> 一辆考车的行驶轨迹 </summary>
    public class DrawTracePics
    {
        private readonly Point[] points;

        /// <summary> 轨迹点,960×960窗口内的像素坐标 </summary>
        public DrawTracePics(params Point[] points)
        {
            this.points = points;
        }

        /// <summary> 在底图副本上画出轨迹线 </summary>
        public Bitmap GetTracePic(BitmapCopy bitmapCopy)
        {
            Bitmap bitmap = bitmapCopy.GetCopy();
            // Graphics.DrawLines needs at least two points, so zero or one point returns the bare
            // background.
            if (points.Length > 1)
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Pen pen = new Pen(Color.Red, 6))
                {
                    g.DrawLines(pen, points);
                }
            }
            return bitmap;
        }
    }
}
