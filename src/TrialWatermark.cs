/*
 * Stamps a decoded text centred across a drawing surface and decides whether printing may go
 * ahead, skipping both whenever the licence status checked through REGISTER.LICENCJE equals
 * AUTORYZOWANA. The text is sized to about 90% of the target width by measuring it once at 24
 * points and scaling the font. Quality level 3 draws a translucent red outline plus translucent
 * dark fill; any other level draws solid black text.
 */
using System;
using System.Drawing;

    public class TrialWatermark
    {
        /// <summary>
        /// With a status other than AUTORYZOWANA, Next(256) gives 0 to 255, and 32 of those values
        /// are multiples of 8, so false comes back about one call in eight.
        /// </summary>
        public static bool ShouldPrint()
        {
            if (REGISTER.LICENCJE.checkCurrentStat() == REGISTER.LICENCJE.STATUS.AUTORYZOWANA)
                return true;
            Random rnd = new Random((int)DateTime.Now.Ticks);
            if (rnd.Next(256) % 8 == 0)
                return false;
            return true;
        }
        /// <summary>
        /// Draws onto the caller's Graphics and leaves it undisposed; w and h give the area to
        /// centre within.
        /// </summary>
        public static void DrawWatermark(Graphics g, int w, int h, int rQ)
        {
            if (REGISTER.LICENCJE.checkCurrentStat() == REGISTER.LICENCJE.STATUS.AUTORYZOWANA)
                return;
            string txt = ADMIN.PROCKI.decode("5245564e54773d3d");
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            Font font = new Font("Arial", 24, FontStyle.Bold);
            SizeF textSize = g.MeasureString(txt, font);
            // Scale factor from a trial measurement, e.g. w=1000 and a 200-wide text at 24pt gives
            // z=4.5, a 108pt font about 900 wide.
            float z = (w * 0.9f) / textSize.Width;
            font = new Font("Arial", 24 * z, FontStyle.Bold);
            textSize = g.MeasureString(txt, font);
            float x = (w - textSize.Width) / 2;
            float y = (h - textSize.Height) / 2;
            if (rQ == 3)
            {
                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                // AddString takes an em size in pixels, so the point size is converted with
                // DpiY/72 to match DrawString.
                path.AddString(
                    txt,
                    font.FontFamily,
                    (int)(font.Style),
                    g.DpiY * font.Size / 72,
                    new PointF(x, y),
                    new StringFormat());
                // Alpha 96 keeps the mark translucent; the outline width grows with z so it stays
                // proportional to the text.
                Pen outlinePen = new Pen(new SolidBrush(Color.FromArgb(96, 255, 1, 1)), 2 * z);
                outlinePen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                g.DrawPath(outlinePen, path);
                g.DrawString(
                    txt,
                    font,
                    new SolidBrush(Color.FromArgb(96, 1, 1, 1)),
                    x,
                    y);
            }
            else
                g.DrawString(txt, font, Brushes.Black, x, y);
        }
        /// <summary>
        /// Same layout as the Graphics overload, but centred on the bitmap's own size; it creates
        /// its own Graphics, disposed at the end.
        /// </summary>
        public static void DrawWatermark(System.Drawing.Bitmap image, int rQ)
        {
            if (REGISTER.LICENCJE.checkCurrentStat() == REGISTER.LICENCJE.STATUS.AUTORYZOWANA)
                return;
            string txt = ADMIN.PROCKI.decode("5245564e54773d3d");
            Graphics g = System.Drawing.Graphics.FromImage(image);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            Font font = new Font("Arial", 24, FontStyle.Bold);
            SizeF textSize = g.MeasureString(txt, font);
            float z = (image.Width * 0.9f) / textSize.Width;
            font = new Font("Arial", 24 * z, FontStyle.Bold);
            textSize = g.MeasureString(txt, font);
            float x = (image.Width - textSize.Width) / 2;
            float y = (image.Height - textSize.Height) / 2;
            if (rQ == 3)
            {
                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                path.AddString(
                    txt,
                    font.FontFamily,
                    (int)(font.Style),
                    g.DpiY * font.Size / 72,
                    new PointF(x, y),
                    new StringFormat());
                Pen outlinePen = new Pen(new SolidBrush(Color.FromArgb(96, 255, 1, 1)), 2 * z);
                outlinePen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                g.DrawPath(outlinePen, path);
                g.DrawString(
                    txt,
                    font,
                    new SolidBrush(Color.FromArgb(96, 1, 1, 1)),
                    x,
                    y);
            }
            else
                g.DrawString(txt, font, Brushes.Black, x, y);
            g.Dispose();
        }
    }
