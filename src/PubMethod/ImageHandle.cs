/*
 * Three static operations on System.Drawing bitmaps, sharing no state and each catching every
 * exception instead of throwing. The first makes a scaled copy drawn with an opacity percentage.
 * The second turns or mirrors a bitmap in place by an EnumImgRotate code. The third copies it at
 * any angle onto a transparent canvas sized by TextHandle.getRotateSize. New bitmaps belong to the
 * caller to dispose; the inputs are not disposed here.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Common.Define;

namespace PubMethod
{
    /// <summary>
    /// 图片处理：缩放、透明度、旋转
    /// </summary>
    public class ImageHandle
    {
        /// <summary>
        /// 压缩图片：按给定宽高缩放（不超过最大宽高），并处理透明度
        /// </summary>
        /// <returns>0成功，-1失败</returns>
        public static int ImageCompress(Bitmap bmpSrc, out Bitmap bmpOut, int nWidth, int nHeight, int nMaxWidth, int nMaxHeight, int nImgTransparent)
        {
            bmpOut = null;
            try
            {
                //等比缩小到最大宽高以内
                double scale = Math.Min(1.0, Math.Min((double)nMaxWidth / nWidth, (double)nMaxHeight / nHeight));
                // scale never exceeds 1, so the image is shrunk to fit but never enlarged. For
                // example, 1000x500 with a 400x400 maximum gives min(1, 0.4, 0.8) = 0.4 and a
                // 400x200 output. Max(1, …) keeps each side at least one pixel.
                bmpOut = new Bitmap(Math.Max(1, (int)(nWidth * scale)), Math.Max(1, (int)(nHeight * scale)));
                using (Graphics g = Graphics.FromImage(bmpOut))
                {
                    //处理透明度
                    ImageAttributes Attributes = new ImageAttributes();
                    // Matrix33 multiplies each pixel's alpha, so nImgTransparent is the percentage
                    // of opacity kept: 100 leaves the image as it is, and 40 keeps 40% of its
                    // alpha.
                    Attributes.SetColorMatrix(new ColorMatrix { Matrix33 = nImgTransparent / 100f }, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    // The whole source is stretched into the whole output, so a source whose
                    // aspect differs from nWidth:nHeight takes on that ratio.
                    g.DrawImage(bmpSrc, new Rectangle(0, 0, bmpOut.Width, bmpOut.Height),
                        0, 0, bmpSrc.Width, bmpSrc.Height, GraphicsUnit.Pixel, Attributes);
                }
                return 0;
            }
            catch
            {
                // The half-built output is released and the out value cleared, so after -1 the
                // caller holds nothing to dispose.
                if (bmpOut != null)
                {
                    bmpOut.Dispose();
                    bmpOut = null;
                }
                return -1;
            }
        }

        /// <summary>
        /// 旋转图片（原图上旋转），nImgRotate取EnumImgRotate
        /// </summary>
        /// <returns>0成功，-1失败</returns>
        public static int ImageRotate(Bitmap bmp, int nImgRotate)
        {
            try
            {
                RotateFlipType type = RotateFlipType.RotateNoneFlipNone;
                // Any other code leaves RotateNoneFlipNone, so the bitmap is unchanged and 0 is
                // still returned.
                switch ((EnumImgRotate)nImgRotate)
                {
                    case EnumImgRotate.ROTATE_90:
                        type = RotateFlipType.Rotate90FlipNone;
                        break;
                    case EnumImgRotate.ROTATE_180:
                        type = RotateFlipType.Rotate180FlipNone;
                        break;
                    case EnumImgRotate.ROTATE_270:
                        type = RotateFlipType.Rotate270FlipNone;
                        break;
                    case EnumImgRotate.ROTATE_HORI:
                        type = RotateFlipType.RotateNoneFlipX;
                        break;
                    case EnumImgRotate.ROTATE_VERT:
                        type = RotateFlipType.RotateNoneFlipY;
                        break;
                }
                // RotateFlip changes bmp itself; a 90 or 270 turn swaps its width and height.
                bmp.RotateFlip(type);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 按角度旋转图片，返回透明底的新图片，大小足以容纳旋转后的原图
        /// </summary>
        /// <returns>失败返回null</returns>
        public static Bitmap ImageRotateEx(Bitmap bmpSrc, int nRotate)
        {
            try
            {
                int[] size = TextHandle.getRotateSize(new int[] { bmpSrc.Width, bmpSrc.Height }, nRotate);
                Bitmap bmpOut = new Bitmap(Math.Max(1, size[0]), Math.Max(1, size[1]));
                using (Graphics g = Graphics.FromImage(bmpOut))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.TranslateTransform(bmpOut.Width / 2f, bmpOut.Height / 2f);
                    //与getRotateSize一致，角度取反（逆时针）
                    g.RotateTransform(-nRotate);
                    // With the origin moved to the canvas centre, drawing from minus half the
                    // source size centres the rotated image; for example, a 100x50 source starts
                    // at (-50, -25).
                    g.DrawImage(bmpSrc, -bmpSrc.Width / 2f, -bmpSrc.Height / 2f, bmpSrc.Width, bmpSrc.Height);
                }
                return bmpOut;
            }
            catch
            {
                return null;
            }
        }
    }
}
