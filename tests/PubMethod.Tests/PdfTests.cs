/*
 * xUnit tests of PdfCompress.PdfCompressByAspose, ScanPdf.ToScanPdf and the PDF export of
 * pubMethod.TextToFile. MakeFormPdf builds its source with PDFsharp's low-level objects: a page
 * with a large noisy JPEG, a text field with its own appearance stream, and a stamp annotation
 * whose appearance draws a second noisy JPEG. Dict and FormXObject register every dictionary as an
 * indirect object, so that other dictionaries can point to it through .Reference. Results are
 * checked with Aspose.Pdf for fields, annotations, page sizes and images, and with PdfPig's word
 * extraction for visible text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Common.Define;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PubMethod;
using Xunit;

public class PdfTests
{
    /// <summary>
    /// Static, so every test shares one folder; the file-count test depends on each of its calls
    /// writing nothing there.
    /// </summary>
    static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pubmethod-pdf-" + Guid.NewGuid())).FullName;

    // A noisy picture, which JPEG cannot shrink much at high quality.
    internal static byte[] Photo(int width, int height, long quality)
    {
        using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        {
            var random = new Random(1);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] data = new byte[bits.Stride * height];
            random.NextBytes(data);
            Marshal.Copy(data, 0, bits.Scan0, data.Length);
            bitmap.UnlockBits(bits);
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            var stream = new MemoryStream();
            bitmap.Save(stream, ImageCodecInfo.GetImageEncoders().First(e => e.MimeType == "image/jpeg"), parameters);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// The pairs alternate key and value and must come in an even count. A string value is stored
    /// as a PDF name, so names are passed with their leading '/'; any other value must already be a
    /// PdfItem. Strings that must stay strings are wrapped in PdfString by the caller.
    /// </summary>
    static PdfDictionary Dict(PdfDocument doc, params object[] pairs)
    {
        var dict = new PdfDictionary(doc);
        for (int i = 0; i < pairs.Length; i += 2)
            dict.Elements[(string)pairs[i]] = pairs[i + 1] is string s ? (PdfItem)new PdfName(s) : (PdfItem)pairs[i + 1];
        doc.Internals.AddObject(dict);
        return dict;
    }

    /// <summary>
    /// The BBox runs from (0,0) to (width,height), so the content's coordinates are in that box's
    /// units.
    /// </summary>
    static PdfDictionary FormXObject(PdfDocument doc, string content, PdfDictionary resources, double width, double height)
    {
        PdfDictionary form = Dict(doc, "/Type", "/XObject", "/Subtype", "/Form", "/BBox", new PdfArray(doc, new PdfReal(0), new PdfReal(0), new PdfReal(width), new PdfReal(height)), "/Resources", resources);
        form.CreateStream(Encoding.ASCII.GetBytes(content));
        return form;
    }

    // A page holding a large photo, a text field showing "FieldValue" and a stamp annotation with an image.
    static string MakeFormPdf(string name)
    {
        var doc = new PdfDocument();
        PdfPage page = doc.AddPage();
        using (XGraphics gfx = XGraphics.FromPdfPage(page))
            gfx.DrawImage(PdfSharp.Drawing.XImage.FromStream(new MemoryStream(Photo(900, 600, 95))), 0, 0, 400, 300);
        PdfDictionary font = Dict(doc, "/Type", "/Font", "/Subtype", "/Type1", "/BaseFont", "/Helvetica");
        // The appearance paints "FieldValue" in 12-point Helvetica, named /Helv in the form's own
        // resources.
        PdfDictionary fieldAppearance = FormXObject(doc, "BT /Helv 12 Tf 2 6 Td (FieldValue) Tj ET", Dict(doc, "/Font", Dict(doc, "/Helv", font.Reference)), 200, 20);
        // The Rect is 200×20 (50..250 by 500..520), the same as the appearance's BBox.
        PdfDictionary field = Dict(doc, "/Type", "/Annot", "/Subtype", "/Widget", "/FT", "/Tx", "/T", new PdfString("name"), "/V", new PdfString("FieldValue"),
            "/Rect", new PdfArray(doc, new PdfReal(50), new PdfReal(500), new PdfReal(250), new PdfReal(520)), "/AP", Dict(doc, "/N", fieldAppearance.Reference));
        PdfDictionary image = Dict(doc, "/Type", "/XObject", "/Subtype", "/Image", "/Width", new PdfInteger(300), "/Height", new PdfInteger(200),
            "/ColorSpace", "/DeviceRGB", "/BitsPerComponent", new PdfInteger(8), "/Filter", "/DCTDecode");
        image.CreateStream(Photo(300, 200, 95));
        // The cm matrix scales the unit image square to 100×50, the size of both the BBox and the
        // stamp's Rect (300..400 by 600..650).
        PdfDictionary stampAppearance = FormXObject(doc, "q 100 0 0 50 0 0 cm /Im1 Do Q", Dict(doc, "/XObject", Dict(doc, "/Im1", image.Reference)), 100, 50);
        PdfDictionary stamp = Dict(doc, "/Type", "/Annot", "/Subtype", "/Stamp",
            "/Rect", new PdfArray(doc, new PdfReal(300), new PdfReal(600), new PdfReal(400), new PdfReal(650)), "/AP", Dict(doc, "/N", stampAppearance.Reference));
        page.Elements["/Annots"] = new PdfArray(doc, field.Reference, stamp.Reference);
        // Only the field is listed in the form; the stamp exists only as a page annotation.
        doc.Internals.Catalog.Elements["/AcroForm"] = Dict(doc, "/Fields", new PdfArray(doc, field.Reference)).Reference;
        string path = Path.Combine(Dir, name);
        doc.Save(path);
        return path;
    }

    /// <summary>
    /// One string per page, with its words joined by single spaces.
    /// </summary>
    internal static string[] PageTexts(string path)
    {
        using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path))
            return pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
    }

    [Fact]
    public void CondenseWithImagesByHandFlattensTheFieldAndShrinksTheFile()
    {
        string source = MakeFormPdf("condense.pdf"), output = Path.Combine(Dir, "condense-out.pdf");
        using (var doc = new Aspose.Pdf.Document(source))
            PdfCompress.PdfCompressByAspose(doc, CompressType.COMPRESS_TYPE_CONDENSE, 30, 72, false, output);

        // The noisy JPEGs make up most of the source, so the output must be under half its size.
        Assert.True(new FileInfo(output).Length < new FileInfo(source).Length / 2);
        // The field's text must still show on the page even though no field or annotation is left.
        Assert.Contains("FieldValue", PageTexts(output)[0]);
        using (var result = new Aspose.Pdf.Document(output))
        {
            Assert.Empty(result.Form.Fields);
            // Aspose.Pdf numbers pages from 1, so Pages[1] is the first page.
            Assert.Empty(result.Pages[1].Annotations);
        }
    }

    [Fact]
    public void ClarityWithImagesByTheLibraryShrinksTheFileAndKeepsTheField()
    {
        string source = MakeFormPdf("clarity.pdf"), output = Path.Combine(Dir, "clarity-out.pdf");
        using (var doc = new Aspose.Pdf.Document(source))
            PdfCompress.PdfCompressByAspose(doc, CompressType.COMPRESS_TYPE_CLARITY, 30, 72, true, output);

        Assert.True(new FileInfo(output).Length < new FileInfo(source).Length / 2);
        using (var result = new Aspose.Pdf.Document(output))
        {
            // With CLARITY and true, the one form field is kept.
            Assert.Single(result.Form.Fields);
            // The field's widget and the stamp.
            Assert.Equal(2, result.Pages[1].Annotations.Count());
        }
    }

    [Fact]
    public void CompressionWithoutAnOutputPathWritesNothingAndANullDocumentReturns()
    {
        string source = MakeFormPdf("nopath.pdf");
        // The count is taken first, so that any new file in the shared folder would show.
        int files = Directory.GetFiles(Dir).Length;
        using (var doc = new Aspose.Pdf.Document(source))
            PdfCompress.PdfCompressByAspose(doc, CompressType.COMPRESS_TYPE_NORMAL, 30, 72, true, "");
        // The last two arguments are left at their defaults, and a null document must return
        // without throwing.
        PdfCompress.PdfCompressByAspose(null, CompressType.COMPRESS_TYPE_NORMAL, 30, 72);

        Assert.Equal(files, Directory.GetFiles(Dir).Length);
    }

    [Fact]
    public void ScanPdfTurnsEveryPageIntoOneImageOfTheSameSize()
    {
        string output = Path.Combine(Dir, "scan-out.pdf");
        using (var doc = new Aspose.Pdf.Document())
        {
            foreach (double width in new[] { 300.0, 500.0 })
            {
                Aspose.Pdf.Page page = doc.Pages.Add();
                // Two pages, 300 and 500 points wide and both 400 high, so each page's size can be
                // checked on its own.
                page.SetPageSize(width, 400);
                page.Paragraphs.Add(new Aspose.Pdf.Text.TextFragment { Text = "Scanned text" });
            }
            ScanPdf.ToScanPdf(doc).Save(output);
        }

        using (var result = new Aspose.Pdf.Document(output))
        {
            // Each page keeps its own width; rounding absorbs floating-point drift.
            Assert.Equal(new[] { 300.0, 500.0 }, result.Pages.Select(p => Math.Round(p.Rect.Width)));
            Assert.All(result.Pages, p => Assert.Equal(400, p.Rect.Height, 0));
            // Each page is expected to be a single image.
            Assert.All(result.Pages, p => Assert.Single(p.Resources.Images));
        }
        // The text is now only pixels, so PdfPig finds no words.
        Assert.All(PageTexts(output), t => Assert.Equal("", t));
    }

    [Fact]
    public void ScanPdfOfANullOrEmptyDocumentGivesNull()
    {
        Assert.Null(ScanPdf.ToScanPdf(null));
        // A document with no pages also gives null.
        Assert.Null(ScanPdf.ToScanPdf(new Aspose.Pdf.Document()));
    }

    [Fact]
    public void PdfExportWritesOnePagePerBlockAndCountsItsLetters()
    {
        string path = Path.Combine(Dir, "export.pdf");

        Assert.Equal(0, pubMethod.TextToFile("hello world/#/b", path));

        // Each block becomes one page.
        Assert.Equal(new[] { "hello world", "b" }, PageTexts(path));
        // 11 = "hello" (5) + "world" (5) + "b" (1); the space is not counted.
        Assert.Equal(11, pubMethod.readFileText(path));
    }
}
