/*
 * Keeps text lines and renders them as white 48-pixel text on a navy 960×960 bitmap, which the
 * caller owns and must dispose.
 */
using System.Drawing;

namespace DrawPics
{
    /// <summary> 一名考生的考试信息 </summary>
    public class DrawStuInfoPics
    {
        private readonly string[] lines;

        /// <summary> 每行一项信息,如姓名、证件号、考试项目 </summary>
        public DrawStuInfoPics(params string[] lines)
        {
            this.lines = lines;
        }

        /// <summary> 960×960的考生信息图 </summary>
        public Bitmap GetStuInfoPic()
        {
            Bitmap bitmap = new Bitmap(960, 960);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 48, GraphicsUnit.Pixel))
            {
                g.Clear(Color.Navy);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Lines are spaced 80 pixels apart from y=40, so the eleventh line (i=10)
                    // starts at 840; text is neither wrapped nor scaled.
                    g.DrawString(lines[i], font, Brushes.White, 40, 40 + i * 80);
                }
            }
            return bitmap;
        }
    }
}
