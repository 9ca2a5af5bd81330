/*
 * Renders a text string into a transparent bitmap and then rotates it. TextDeal and TextDealEx
 * check the text, build fonts through CreateTextFont and pass them to TextToBitmap. TextToBitmap
 * measures the text with MeasureText and widens the box for italic via getRotateSize. It then
 * either draws at the given font and hands the bitmap to ImageHandle.ImageCompress, or draws at a
 * larger font and scales it down. TextDealEx takes its colour from the static m_nFontColor, so
 * that field must be set before calling it; the other static style fields are not read by these
 * methods.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace PubMethod
{
    public class TextHandle
    {
        /// <summary>
        /// Process-wide static settings shared by all callers; only m_nFontColor is read here,
        /// through colorHexToRgb.
        /// </summary>
        public static string m_strFontName = "宋体";         //字体名字
        public static int m_nFontSize = 26;                  //字体大小
        public static string m_nFontColor = "#000000";       //字体颜色
        public static int m_nBold = 0;
        public static int m_nItalic = 0;
        public static int m_nUnderline = 0;

        /// <summary>
        /// Returns -1 when the trimmed text is empty or no bitmap was produced, otherwise the
        /// result code of ImageHandle.ImageRotate on OutBmp; the text is always drawn in black.
        /// </summary>
        public static int TextDeal(string strText, out Bitmap OutBmp, int nOutImgWidth, int nOutImgHeight, string strFontName, int nFontSize, int nImgTransparent, int nImgRotate, bool isCompress = true)
        {
            int nDealReslut = -1;
            OutBmp = null;

            // Trimming first means whitespace-only input is rejected, unlike TextDealEx, which
            // checks the untrimmed string.
            strText = strText == null ? null : strText.Trim();

            if (string.IsNullOrEmpty(strText))
            {
                return nDealReslut;
            }

            Rectangle rectOut = new Rectangle(0, 0, nOutImgWidth, nOutImgHeight);
            Font vFont = CreateTextFont(strFontName, nFontSize, false, false, false);

            Font vBigFont = null;
            if (!isCompress)
            {
                // The big font scales with the requested size here, so size 26 renders at 52
                // points before being scaled down.
                vBigFont = CreateTextFont(strFontName, nFontSize * 2, false, false, false);
            }

            TextToBitmap(strText, out OutBmp, vFont, rectOut, System.Drawing.Color.Black, System.Drawing.Color.Transparent, nImgTransparent, vBigFont);
            vFont.Dispose();
            if (vBigFont != null)
                vBigFont.Dispose();
            if (OutBmp == null)
            {
                return nDealReslut;
            }

            nDealReslut = ImageHandle.ImageRotate(OutBmp, nImgRotate);

            return nDealReslut;
        }

        /// <summary>
        /// 将用户网站输入的十六进制色 转换成 三通道色
        /// </summary>
        /// <returns></returns>
        public static System.Drawing.Color colorHexToRgb()
        {
            // Expects "#RRGGBB": characters 1-2, 3-4 and 5-6 are parsed as hex and character 0 is
            // skipped unchecked, so "#1E90FF" gives (30,144,255). A null, short or non-hex string
            // throws into the catch, and both that and an empty string give black.
            try
            {
                if (m_nFontColor.Length == 0)
                {
                    return System.Drawing.Color.FromArgb(0, 0, 0);
                }

                int r = int.Parse(m_nFontColor.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int g = int.Parse(m_nFontColor.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int b = int.Parse(m_nFontColor.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                return Color.FromArgb(r, g, b);
            }
            catch
            {
                return System.Drawing.Color.FromArgb(0, 0, 0);
            }
            
        }

        /// <summary>
        /// Same flow as TextDeal, but it applies bold, italic and underline and colours the text
        /// from m_nFontColor. With isCompress false it always uses a fixed 120-point big font.
        /// OutBmp is replaced by ImageRotateEx's result, and 0 is returned only if that result is
        /// non-null.
        /// </summary>
        public static int TextDealEx(string strText, out Bitmap OutBmp, int nOutImgWidth, int nOutImgHeight, string strFontName, int nFontSize, int nImgTransparent, int nImgRotate, bool bold = false,bool italic = false, bool underline = false, bool isCompress = true)
        {
            int nDealReslut = -1;
            OutBmp = null;

            if (string.IsNullOrEmpty(strText))
            {
                return nDealReslut;
            }

            Rectangle rectOut = new Rectangle(0, 0, nOutImgWidth, nOutImgHeight);
            Font vFont = CreateTextFont(strFontName, nFontSize, bold, italic, underline);

            Font vBigFont = null;
            if (!isCompress)
            {
                vBigFont = CreateTextFont(strFontName, 120, bold, italic, underline);
            }

            System.Drawing.Color fontColor = colorHexToRgb();   
            TextToBitmap(strText, out OutBmp, vFont, rectOut, fontColor, System.Drawing.Color.Transparent, nImgTransparent, vBigFont);
            vFont.Dispose();
            if (vBigFont != null)
                vBigFont.Dispose();
            if (OutBmp == null)
            {
                return nDealReslut;
            }
            OutBmp = ImageHandle.ImageRotateEx(OutBmp, nImgRotate);
            if (OutBmp != null)
            {
                nDealReslut = 0;
            }
            return nDealReslut;
        }

        /// <summary>
        /// In the default path it draws at actual size and leaves sizing and transparency to
        /// ImageCompress, whose code becomes the result. With bigFont it draws large and downscales
        /// into a bitmap of the small measured size, applying transparency itself; that path leaves
        /// the result at -1, so callers test OutBmp instead.
        /// </summary>
        private static int TextToBitmap(string strText, out Bitmap OutBmp, Font font, Rectangle rect, Color fontcolor, Color backColor, int nImgTransparent, Font bigFont = null)
        {
            int nDealReslut = -1;
            OutBmp = null;
            Bitmap bitmap = null;

            try
            {
                // GenericTypographic measures without the default format's extra padding, and the
                // same format is used for drawing so that measurement and rendering agree.
                StringFormat stringFormat = StringFormat.GenericTypographic;
                SizeF textSize = MeasureText(strText, font, PointF.Empty, stringFormat);

                int w = (int)Math.Ceiling(textSize.Width);
                int h = (int)Math.Ceiling(textSize.Height);

                //处理透明度;0f---1f
                float val = nImgTransparent / 100f;

                // Italic glyphs lean, so the box grows to the bounds of a 12-degree rotation:
                // 100x30 becomes 104x50.
                if (font.Italic)
                {
                    //判断是否有斜体，是否要扩大文字区域大小，避免文字大小偏小。
                    int[] sr = getRotateSize(new int[] { w, h }, 12);
                    w = sr[0];
                    h = sr[1];
                }

                // A 0x0 output size equals Rectangle.Empty, so the measured text size becomes the
                // output size.
                if (rect == Rectangle.Empty)
                {
                    rect = new Rectangle(0, 0, w, h);
                }

                //文字
                Rectangle rFont = new Rectangle(0, 0, w, h);
                if (bigFont == null)
                {
                    bitmap = new Bitmap(rFont.Width, rFont.Height);
                    using (Graphics gFont = Graphics.FromImage(bitmap))
                    {
                        gFont.TextRenderingHint = TextRenderingHint.AntiAlias;

                        using (Brush fontBrush = new SolidBrush(fontcolor), backBrush = new SolidBrush(backColor))
                        {
                            gFont.FillRectangle(backBrush, rFont);
                            gFont.DrawString(strText, font, fontBrush, rFont, stringFormat);
                        }
                    }

                    //根据输出文字大小压缩图片
                    nDealReslut = ImageHandle.ImageCompress(bitmap, out OutBmp, rect.Width, rect.Height, 596, 596, nImgTransparent);
                }
                else //由于图片方式压缩文字字体，导致底部出现阴影，故如大字体情况下，先写字体，再压缩
                {
                    OutBmp = new Bitmap(rFont.Width, rFont.Height);

                    SizeF bigTextSize = MeasureText(strText, bigFont, PointF.Empty, stringFormat);
                    int bigWidth = (int)Math.Ceiling(bigTextSize.Width);
                    int bigHeight = (int)Math.Ceiling(bigTextSize.Height);

                    if (bigFont.Italic)
                    {
                        //判断是否有斜体，是否要扩大文字区域大小，避免文字大小偏小。
                        int[] sr = getRotateSize(new int[] { bigWidth, bigHeight }, 12);
                        bigWidth = sr[0];
                        bigHeight = sr[1];
                    }

                    Bitmap bigBitmap = new Bitmap(bigWidth, bigHeight);
                    using (Graphics gFont = Graphics.FromImage(bigBitmap))
                    {
                        gFont.TextRenderingHint = TextRenderingHint.AntiAlias;

                        using (Brush fontBrush = new SolidBrush(fontcolor), backBrush = new SolidBrush(backColor))
                        {
                            gFont.FillRectangle(backBrush, new Rectangle(0, 0, bigWidth, bigHeight));
                            gFont.DrawString(strText, bigFont, fontBrush, 0, 0, stringFormat);
                        }
                    }
                    // A new ColorMatrix is identity, and only Matrix33, the alpha scale, is set,
                    // so a value of 60 multiplies every pixel's alpha by 0.6 and leaves colour
                    // unchanged.
                    using (Graphics g = Graphics.FromImage(OutBmp))
                    {
                        //处理透明度
                        ColorMatrix Matrix = new ColorMatrix
                        {
                            Matrix33 = val
                        };
                        ImageAttributes Attributes = new ImageAttributes();
                        Attributes.SetColorMatrix(Matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                        g.DrawImage(bigBitmap,    // 原图
                            new Rectangle(0,        // 目标绘制区域
                                0,
                                OutBmp.Width,
                                OutBmp.Height),
                            0,                      // 原图x起点
                            0,                      // 原图y起点
                            bigBitmap.Width,   // 原图宽度
                            bigBitmap.Height,  // 原图高度
                            GraphicsUnit.Pixel,     // 坐标单位
                            Attributes);            // ImageAttributes
                    }
                    bigBitmap.Dispose();
                }


                return nDealReslut;

            }
            catch
            {
                return nDealReslut;
            }
            finally
            {
                //释放资源
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }

        /// <summary>
        /// Returns the axis-aligned bounding box of a wh[0] x wh[1] rectangle rotated by nRotate
        /// degrees, truncated to ints; for example, 100x100 at 45 degrees gives 141x141. Each
        /// dimension takes the larger of both sign combinations, so negating the angle does not
        /// change the result.
        /// </summary>
        public static int[] getRotateSize(int[] wh, int nRotate)
        {
            nRotate = (-1 * nRotate) % 360;
            double rot = (nRotate) * Math.PI / 180;
            double cosVal = Math.Cos(rot);
            double sinVal = Math.Sin(rot);
            int oldw = wh[0];
            int oldh = wh[1];
            int neww = (int)Math.Max(Math.Abs(oldw * cosVal - oldh * sinVal), Math.Abs(oldw * cosVal + oldh * sinVal));
            int newh = (int)Math.Max(Math.Abs(oldw * sinVal - oldh * cosVal), Math.Abs(oldw * sinVal + oldh * cosVal));
            return new int[] { neww, newh };
        }

        //获取字符串所占文件长宽
        public static SizeF MeasureText(string StrText, Font font, PointF origin, StringFormat stringFormat)
        {
            // A throwaway 1x1 bitmap only supplies a Graphics for measuring; any exception yields
            // 0x0 instead of propagating.
            Bitmap myBitmap = null;
            SizeF stringSize = new SizeF(0, 0);

            try
            {
                myBitmap = new Bitmap(1, 1);
                using (Graphics g = Graphics.FromImage(myBitmap))
                {
                    stringSize = g.MeasureString(StrText, font, origin, stringFormat);
                }

                return stringSize;
            }
            catch
            {
                return stringSize;
            }
            finally
            {
                //释放资源
                if (myBitmap != null)
                {
                    myBitmap.Dispose();
                    myBitmap = null;
                }
            }
        }

        public static Font CreateTextFont(string strFontName, int nFontSize, bool bold = false, bool italic = false, bool underline = false)
        {
            // A null or empty name falls back to Arial, and if the Font constructor throws, Arial
            // is tried with the same size and style; the style flags combine bitwise, so bold plus
            // underline gives Bold|Underline.
            strFontName = string.IsNullOrEmpty(strFontName) ? "Arial" : strFontName;
            FontStyle nStyle = FontStyle.Regular;
            try
            {
                if (bold)
                    nStyle |= FontStyle.Bold;

                if (italic)
                    nStyle |= FontStyle.Italic;

                if (underline)
                    nStyle |= FontStyle.Underline;

                return new Font(strFontName, nFontSize, nStyle);
            }
            catch
            {
                return new Font("Arial", nFontSize, nStyle);
            }
        }
    }
}
