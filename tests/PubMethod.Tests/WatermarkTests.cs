/*
 * Tests TextHandle's watermark rendering by reading back pixel colour and alpha, and checks that
 * it rejects blank text and bad colours. The static m_nFontColor is shared by all calls, so tests
 * that change it restore black in a finally block.
 */
using System.Drawing;
using System.Linq;
using Common.Define;
using PubMethod;
using Xunit;

public class WatermarkTests
{
    /// <summary>
    /// Flattens pixels row by row: index i maps to (i % width, i / width), so with width 60, i = 61
    /// is (1, 1).
    /// </summary>
    static Color[] Pixels(Bitmap bitmap) =>
        Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width)).ToArray();

    [Fact]
    public void TextDealDrawsFadedBlackTextOnATransparentBitmapAndTurnsIt()
    {
        Assert.Equal(0, TextHandle.TextDeal("Watermark", out Bitmap bitmap, 200, 60, "Arial", 26, 50, (int)EnumImgRotate.ROTATE_90));

        // A 90 degree turn swaps the 200 by 60 request into 60 wide and 200 high.
        Assert.Equal(new Size(60, 200), bitmap.Size);
        Color[] pixels = Pixels(bitmap);
        Assert.Equal(0, pixels[0].A);
        Color[] text = pixels.Where(p => p.A > 0).ToArray();
        Assert.NotEmpty(text);
        // The range brackets 127, about half of 255, for the alpha argument 50.
        Assert.InRange(text.Max(p => p.A), 110, 140);
        Assert.All(text, p => Assert.True(p.R < 20 && p.G < 20 && p.B < 20));
    }

    [Fact]
    public void TextDealExDrawsInTheFontColourOnATurnedCanvas()
    {
        TextHandle.m_nFontColor = "#FF0000";
        try
        {
            Assert.Equal(0, TextHandle.TextDealEx("Watermark", out Bitmap flat, 0, 0, "Arial", 26, 100, 0, true));
            Assert.Equal(0, TextHandle.TextDealEx("Watermark", out Bitmap turned, 0, 0, "Arial", 26, 100, 45, true));

            // The turned bitmap's size must match what getRotateSize reports for the flat size at
            // 45 degrees.
            Assert.Equal(TextHandle.getRotateSize(new[] { flat.Width, flat.Height }, 45), new[] { turned.Width, turned.Height });
            Assert.True(turned.Height > flat.Height);
            Assert.Contains(Pixels(turned), p => p.A > 200 && p.R > 200 && p.G < 60 && p.B < 60);
            Assert.Equal(0, turned.GetPixel(0, 0).A);
        }
        finally
        {
            TextHandle.m_nFontColor = "#000000";
        }
    }

    [Fact]
    public void EmptyOrBlankTextGivesNoBitmapAndABadColourGivesBlack()
    {
        // Whitespace-only text counts as empty, so the call returns -1 and no bitmap.
        Assert.Equal(-1, TextHandle.TextDeal("   ", out Bitmap blank, 200, 60, "Arial", 26, 50, 0));
        Assert.Null(blank);
        Assert.Equal(-1, TextHandle.TextDealEx("", out Bitmap empty, 200, 60, "Arial", 26, 50, 0));
        Assert.Null(empty);

        TextHandle.m_nFontColor = "#GG0000";
        try
        {
            Assert.Equal(Color.FromArgb(0, 0, 0), TextHandle.colorHexToRgb());
        }
        finally
        {
            TextHandle.m_nFontColor = "#000000";
        }
    }
}
