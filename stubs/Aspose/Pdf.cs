// Stand-in for Aspose.Pdf, which no registry here serves: only the members that PubMethod calls.
// PDFsharp opens, changes and saves documents, PdfPig reads their text and Debian's pdftoppm renders pages.
// Of the optimisation options, LinkDuplcateStreams and AllowReusePageContent stay settings: PDFsharp has no means for them.
// RemoveUnusedObjects and RemoveUnusedStreams need no work of their own: PDFsharp drops unreachable objects on every save.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Filters;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        internal PdfDocument Doc;

        static Document()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFonts();
        }

        public Document() { Doc = new PdfDocument(); Pages = new Pages(this); }

        public Document(string path) { Doc = PdfReader.Open(path, PdfDocumentOpenMode.Modify); Pages = new Pages(this); }

        public Pages Pages { get; }

        public Forms.Form Form => new Forms.Form(this);

        // PDFsharp saves a document only once: write it out, then go on with the written bytes opened again.
        internal byte[] Snapshot()
        {
            foreach (Page page in Pages)
                page.LayOut();
            // PDFsharp writes new metadata on every save; the old stream would be left behind unused.
            Doc.Internals.Catalog.Elements.Remove("/Metadata");
            var stream = new MemoryStream();
            Doc.Save(stream, false);
            byte[] bytes = stream.ToArray();
            Doc = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            for (int i = 0; i < Pages.List.Count; i++)
                Pages.List[i].P = Doc.Pages[i];
            return bytes;
        }

        public void Save(string path) => File.WriteAllBytes(path, Snapshot());

        public void OptimizeResources() => OptimizeResources(new Optimization.OptimizationOptions());

        public void OptimizeResources(Optimization.OptimizationOptions options)
        {
            var imageOptions = options.ImageCompressionOptions;
            if (imageOptions.CompressImages)
            {
                var done = new HashSet<PdfDictionary>();
                // An image is taken to be shown at most at the size of its page.
                double scale = imageOptions.ResizeImages ? imageOptions.MaxResolution / 72.0 : 0;
                foreach (Page page in Pages)
                {
                    foreach (XImage image in AllImages(page.Resources).Where(i => done.Add(i.Dict)))
                    {
                        // An image of a kind that is not decoded stays as it is.
                        try { image.Recompress(imageOptions.ImageQuality, page.Rect.Width * scale, page.Rect.Height * scale); }
                        catch (Exception) { }
                    }
                }
            }
            foreach (PdfDictionary dict in Doc.Internals.GetAllObjects().OfType<PdfDictionary>())
            {
                if (options.UnembedFonts && dict.Elements.GetName("/Type") == "/FontDescriptor")
                {
                    dict.Elements.Remove("/FontFile");
                    dict.Elements.Remove("/FontFile2");
                    dict.Elements.Remove("/FontFile3");
                }
                if (dict.Stream != null && !dict.Elements.ContainsKey("/Filter"))
                    dict.Stream.Zip();
            }
            Doc.Options.CompressContentStreams = true;
        }

        static IEnumerable<XImage> AllImages(Resources resources) =>
            resources.Images.Concat(resources.Forms.Where(f => f.Resources != null).SelectMany(f => AllImages(f.Resources)));

        public void Dispose() => Doc.Dispose();
    }

    // PDFsharp's Core build finds no fonts on Linux: every family is drawn with Debian's DejaVu Sans (fonts-dejavu-core).
    class DejaVuFonts : IFontResolver
    {
        /// <summary>
        /// Every family is drawn with DejaVu Sans, or DejaVu Sans Bold when bold, and italic is
        /// ignored, so text never appears in the font asked for; Aspose.Pdf uses the named font. If
        /// the DejaVu files are not at that path, GetFont throws.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");

        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }

    public class Pages : IEnumerable<Page>
    {
        readonly Document owner;
        internal readonly List<Page> List;

        internal Pages(Document owner)
        {
            this.owner = owner;
            List = owner.Doc.Pages.Cast<PdfPage>().Select(p => new Page(owner, p)).ToList();
        }

        public int Count => List.Count;

        public Page this[int index] => List[index - 1];

        public Page Add()
        {
            var page = new Page(owner, owner.Doc.AddPage());
            List.Add(page);
            return page;
        }

        // A page of another document: PDFsharp imports pages only from a document opened for import.
        public Page Add(Page page)
        {
            int index = page.Owner.Pages.List.IndexOf(page);
            var source = PdfReader.Open(new MemoryStream(page.Owner.Snapshot()), PdfDocumentOpenMode.Import);
            var added = new Page(owner, owner.Doc.AddPage(source.Pages[index]));
            List.Add(added);
            return added;
        }

        public void Remove(Page page)
        {
            owner.Doc.Pages.Remove(page.P);
            List.Remove(page);
        }

        public IEnumerator<Page> GetEnumerator() => List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Page
    {
        internal readonly Document Owner;
        internal PdfPage P;
        readonly List<Text.TextFragment> fragments = new List<Text.TextFragment>();

        internal Page(Document owner, PdfPage page) { Owner = owner; P = page; }

        public Rectangle Rect => new Rectangle { Width = P.Width.Point, Height = P.Height.Point };

        public PageInfo PageInfo { get; } = new PageInfo();

        public Paragraphs Paragraphs => new Paragraphs(fragments);

        public Annotations.AnnotationCollection Annotations => new Annotations.AnnotationCollection(this);

        public Resources Resources => new Resources(P.Resources);

        public void SetPageSize(double width, double height)
        {
            P.Width = XUnit.FromPoint(width);
            P.Height = XUnit.FromPoint(height);
        }

        public void AddStamp(ImageStamp stamp)
        {
            var image = new PdfDictionary(Owner.Doc);
            // The stamp image is always stored as a JPEG, so a PNG's transparency is lost;
            // Aspose.Pdf keeps it.
            XImage.SetJpeg(image, stamp.Bytes);
            double width = stamp.Width > 0 ? stamp.Width : image.Elements.GetInteger("/Width");
            double height = stamp.Height > 0 ? stamp.Height : image.Elements.GetInteger("/Height");
            Draw(image, width, height, stamp.XIndent, stamp.YIndent, stamp.Background, stamp.Opacity);
        }

        // The text fragments are laid out within the margins when the document is written.
        internal void LayOut()
        {
            if (fragments.Count == 0)
                return;
            MarginInfo m = PageInfo.Margin;
            using (XGraphics gfx = XGraphics.FromPdfPage(P))
            {
                // All fragments go into one block at 12 points in DejaVu Sans, and text past the
                // bottom margin is not drawn, whereas Aspose.Pdf carries overflowing paragraphs
                // onto new pages.
                new XTextFormatter(gfx).DrawString(string.Join("\n", fragments.Select(f => f.Text)), new XFont("DejaVu Sans", 12), XBrushes.Black,
                    new XRect(m.Left, m.Top, P.Width.Point - m.Left - m.Right, P.Height.Point - m.Top - m.Bottom));
            }
            fragments.Clear();
        }

        // Draws an image or form XObject with the matrix [a 0 0 d e f], behind or over the page's content.
        internal void Draw(PdfDictionary xobject, double a, double d, double e, double f, bool background, double opacity)
        {
            if (!xobject.IsIndirect)
                Owner.Doc.Internals.AddObject(xobject);
            string gs = "";
            if (opacity < 1)
            {
                var state = new PdfDictionary(Owner.Doc);
                state.Elements.SetName("/Type", "/ExtGState");
                state.Elements.SetReal("/ca", opacity);
                state.Elements.SetReal("/CA", opacity);
                gs = AddResource("/ExtGState", state) + " gs ";
            }
            string ops = FormattableString.Invariant($"q {gs}{a} 0 0 {d} {e} {f} cm {AddResource("/XObject", xobject.Reference)} Do Q\n");
            if (!background)
            {
                P.Contents.PrependContent().CreateStream(Encoding.ASCII.GetBytes("q\n"));
                ops = "Q\n" + ops;
            }
            (background ? P.Contents.PrependContent() : P.Contents.AppendContent()).CreateStream(Encoding.ASCII.GetBytes(ops));
        }

        string AddResource(string kind, PdfItem item)
        {
            PdfDictionary resources = P.Resources;
            PdfDictionary entries = resources.Elements.GetDictionary(kind);
            if (entries == null)
                resources.Elements[kind] = entries = new PdfDictionary(Owner.Doc);
            int n = entries.Elements.Count;
            while (entries.Elements.ContainsKey("/Stand" + n))
                n++;
            entries.Elements["/Stand" + n] = item;
            return "/Stand" + n;
        }
    }

    public class Rectangle
    {
        public double Width { get; internal set; }
        public double Height { get; internal set; }
    }

    public class PageInfo
    {
        public MarginInfo Margin { get; } = new MarginInfo();
    }

    public class MarginInfo
    {
        public double Top { get; set; } = 72;
        public double Bottom { get; set; } = 72;
        public double Left { get; set; } = 72;
        public double Right { get; set; } = 72;
    }

    public class Paragraphs
    {
        readonly List<Text.TextFragment> fragments;

        internal Paragraphs(List<Text.TextFragment> fragments) { this.fragments = fragments; }

        public void Add(Text.TextFragment fragment) => fragments.Add(fragment);
    }

    public class Resolution
    {
        internal readonly int Value;

        public Resolution(int value) { Value = value; }
    }

    public class ImageStamp
    {
        internal readonly byte[] Bytes;

        public ImageStamp(Stream stream) { Bytes = XImage.ReadAll(stream); }

        public bool Background { get; set; }
        public double XIndent { get; set; }
        public double YIndent { get; set; }
        public double Opacity { get; set; } = 1;
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Resources
    {
        readonly PdfDictionary dict;

        internal Resources(PdfDictionary dict) { this.dict = dict; }

        IEnumerable<PdfDictionary> XObjects(string subtype)
        {
            PdfDictionary xobjects = dict.Elements.GetDictionary("/XObject");
            if (xobjects == null)
                return Enumerable.Empty<PdfDictionary>();
            return xobjects.Elements.Keys.Select(k => xobjects.Elements.GetDictionary(k))
                .Where(x => x != null && x.Elements.GetName("/Subtype") == subtype).ToList();
        }

        public XImageCollection Images => new XImageCollection(XObjects("/Image").Select(x => new XImage(x)).ToList());

        public IEnumerable<XForm> Forms => XObjects("/Form").Select(x => new XForm(x)).ToList();
    }

    public class XForm
    {
        readonly PdfDictionary dict;

        internal XForm(PdfDictionary dict) { this.dict = dict; }

        public Resources Resources
        {
            get
            {
                PdfDictionary resources = dict.Elements.GetDictionary("/Resources");
                return resources == null ? null : new Resources(resources);
            }
        }
    }

    public class XImageCollection : IEnumerable<XImage>
    {
        readonly List<XImage> images;

        internal XImageCollection(List<XImage> images) { this.images = images; }

        // The stream already holds the JPEG at the quality given.
        public void Replace(int index, Stream stream, int quality) => XImage.SetJpeg(images[index - 1].Dict, XImage.ReadAll(stream));

        public IEnumerator<XImage> GetEnumerator() => images.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class XImage
    {
        internal readonly PdfDictionary Dict;

        internal XImage(PdfDictionary dict) { Dict = dict; }

        public void Save(Stream stream, ImageFormat format, int resolution)
        {
            // An image with a filter, colour space or bit depth that Decode does not read throws
            // NotSupportedException here, where Aspose.Pdf saves it.
            using (Bitmap bitmap = Decode())
            {
                bitmap.SetResolution(resolution, resolution);
                bitmap.Save(stream, format);
            }
        }

        // A JPEG stream as it is, 8-bit RGB or grey samples (unfiltered or Flate) into a bitmap; no other kind.
        internal Bitmap Decode()
        {
            PdfItem filter = Dict.Elements["/Filter"];
            byte[] data = Dict.Stream.Value;
            if (filter != null && filter.ToString().Contains("/DCTDecode"))
                return new Bitmap(new MemoryStream(data));
            if (filter != null)
                data = filter.ToString().Contains("/FlateDecode") ? Filtering.Decode(data, filter, Dict.Elements["/DecodeParms"]) : null;
            int width = Dict.Elements.GetInteger("/Width"), height = Dict.Elements.GetInteger("/Height");
            string space = Dict.Elements.GetName("/ColorSpace");
            int n = space == "/DeviceRGB" ? 3 : space == "/DeviceGray" ? 1 : 0;
            if (data == null || n == 0 || Dict.Elements.GetInteger("/BitsPerComponent") != 8 || data.Length < width * height * n)
                throw new NotSupportedException("This kind of PDF image is not decoded.");
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[bits.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                        row[x * 3 + 2 - c] = data[(y * width + x) * n + (n == 3 ? c : 0)];
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        internal void Recompress(int quality, double maxWidth, double maxHeight)
        {
            using (Bitmap bitmap = Decode())
            {
                double scale = maxWidth > 0 ? Math.Min(1, Math.Min(maxWidth / bitmap.Width, maxHeight / bitmap.Height)) : 1;
                using (var scaled = new Bitmap(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))))
                {
                    var jpeg = new MemoryStream();
                    var parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    scaled.Save(jpeg, ImageCodecInfo.GetImageEncoders().First(e => e.MimeType == "image/jpeg"), parameters);
                    SetJpeg(Dict, jpeg.ToArray());
                }
            }
        }

        // Makes the dictionary an image XObject holding the JPEG (another format is turned into a JPEG first).
        internal static void SetJpeg(PdfDictionary image, byte[] jpeg)
        {
            bool gray;
            using (var bitmap = new Bitmap(new MemoryStream(jpeg)))
            {
                if (!bitmap.RawFormat.Equals(ImageFormat.Jpeg))
                {
                    var converted = new MemoryStream();
                    bitmap.Save(converted, ImageFormat.Jpeg);
                    jpeg = converted.ToArray();
                }
                gray = (bitmap.Flags & (int)ImageFlags.ColorSpaceGray) != 0;
                image.Elements.SetInteger("/Width", bitmap.Width);
                image.Elements.SetInteger("/Height", bitmap.Height);
            }
            image.Elements.SetName("/Type", "/XObject");
            image.Elements.SetName("/Subtype", "/Image");
            image.Elements.SetName("/ColorSpace", gray ? "/DeviceGray" : "/DeviceRGB");
            image.Elements.SetInteger("/BitsPerComponent", 8);
            image.Elements.SetName("/Filter", "/DCTDecode");
            image.Elements.Remove("/DecodeParms");
            image.Elements.Remove("/Decode");
            if (image.Stream == null)
                image.CreateStream(jpeg);
            else
                image.Stream.Value = jpeg;
        }

        internal static byte[] ReadAll(Stream stream)
        {
            stream.Position = 0;
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }

    static class Items
    {
        internal static IEnumerable<PdfDictionary> Dictionaries(PdfArray array) =>
            array == null ? Enumerable.Empty<PdfDictionary>()
                : array.Elements.Select(i => i is PdfReference r ? r.Value : i).OfType<PdfDictionary>().ToList();

        internal static void Remove(PdfArray array, PdfDictionary dict)
        {
            for (int i = array == null ? -1 : array.Elements.Count - 1; i >= 0; i--)
                if ((array.Elements[i] is PdfReference r ? r.Value : array.Elements[i]) == dict)
                    array.Elements.RemoveAt(i);
        }
    }
}

namespace Aspose.Pdf.Devices
{
    // The renderer is not rebuilt: the page is handed to Debian's pdftoppm (poppler-utils).
    public class JpegDevice
    {
        readonly Resolution resolution;
        readonly int quality;

        public JpegDevice(Resolution resolution, int quality) { this.resolution = resolution; this.quality = quality; }

        public void Process(Page page, Stream output)
        {
            int number = page.Owner.Pages.List.IndexOf(page) + 1;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "page.pdf"), page.Owner.Snapshot());
                // The pdftoppm program must be on the path; without it Process.Start throws, where
                // Aspose.Pdf renders pages by itself.
                var info = new ProcessStartInfo("pdftoppm", $"-jpeg -jpegopt quality={quality} -r {resolution.Value} -f {number} -l {number} -singlefile page.pdf page")
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                };
                using (Process process = System.Diagnostics.Process.Start(info))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new InvalidOperationException("pdftoppm failed with exit code " + process.ExitCode);
                }
                byte[] jpeg = File.ReadAllBytes(Path.Combine(dir, "page.jpg"));
                output.Write(jpeg, 0, jpeg.Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextFragment
    {
        public string Text { get; set; }
    }

    // PdfPig reads the words of the page last visited.
    public class TextFragmentAbsorber
    {
        public List<TextFragment> TextFragments { get; private set; } = new List<TextFragment>();

        public void Visit(Page page)
        {
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(page.Owner.Snapshot()))
            {
                // Each fragment here is one word as PdfPig splits the page, holding only its text,
                // while Aspose.Pdf gives runs of text that can span several words and carry
                // position and style.
                TextFragments = pdf.GetPage(page.Owner.Pages.List.IndexOf(page) + 1).GetWords()
                    .Select(w => new TextFragment { Text = w.Text }).ToList();
            }
        }
    }
}

namespace Aspose.Pdf.Forms
{
    public class Form
    {
        readonly Document doc;

        internal Form(Document doc) { this.doc = doc; }

        internal PdfArray FieldArray => doc.Doc.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields");

        public IEnumerable<Field> Fields => Items.Dictionaries(FieldArray).Select(d => new Field(this, doc, d)).ToList();
    }

    public class Field
    {
        readonly Form form;
        readonly Document doc;
        readonly PdfDictionary dict;

        internal Field(Form form, Document doc, PdfDictionary dict) { this.form = form; this.doc = doc; this.dict = dict; }

        // Each widget of the field is flattened on its page, and the field leaves the form.
        public void Flatten()
        {
            PdfArray kids = dict.Elements.GetArray("/Kids");
            var widgets = kids == null ? new List<PdfDictionary> { dict } : Items.Dictionaries(kids).ToList();
            foreach (Page page in doc.Pages)
                foreach (Annotations.Annotation annotation in page.Annotations.Where(a => widgets.Contains(a.Dict)))
                    annotation.Flatten();
            Items.Remove(form.FieldArray, dict);
        }
    }
}

namespace Aspose.Pdf.Annotations
{
    public class AnnotationCollection : IEnumerable<Annotation>
    {
        readonly Page page;
        readonly List<Annotation> annotations;

        internal AnnotationCollection(Page page)
        {
            this.page = page;
            annotations = Items.Dictionaries(page.P.Elements.GetArray("/Annots"))
                .Select(d => d.Elements.GetName("/Subtype") == "/Stamp" ? new StampAnnotation(page, d) : new Annotation(page, d)).ToList();
        }

        /// <summary>
        /// The annotations already read stay in this collection, so it still enumerates them after
        /// Clear; Aspose.Pdf empties it.
        /// </summary>
        public void Clear() => page.P.Elements.Remove("/Annots");

        public IEnumerator<Annotation> GetEnumerator() => annotations.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Annotation
    {
        internal readonly Page Page;
        internal readonly PdfDictionary Dict;

        internal Annotation(Page page, PdfDictionary dict) { Page = page; Dict = dict; }

        internal PdfDictionary Appearance
        {
            get
            {
                PdfDictionary normal = Dict.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
                return normal != null && normal.Stream == null ? normal.Elements.GetDictionary(Dict.Elements.GetName("/AS")) : normal;
            }
        }

        // Draws the normal appearance into the page's content at the annotation's rectangle, then removes the annotation.
        public void Flatten()
        {
            PdfDictionary appearance = Appearance;
            if (appearance?.Stream != null)
            {
                PdfRectangle rect = Dict.Elements.GetRectangle("/Rect"), box = appearance.Elements.GetRectangle("/BBox");
                double sx = box.Width == 0 ? 1 : rect.Width / box.Width, sy = box.Height == 0 ? 1 : rect.Height / box.Height;
                Page.Draw(appearance, sx, sy, rect.X1 - box.X1 * sx, rect.Y1 - box.Y1 * sy, false, 1);
            }
            Items.Remove(Page.P.Elements.GetArray("/Annots"), Dict);
        }
    }

    public class StampAnnotation : Annotation
    {
        internal StampAnnotation(Page page, PdfDictionary dict) : base(page, dict) { }

        XImage AppearanceImage
        {
            get
            {
                PdfDictionary resources = Appearance?.Elements.GetDictionary("/Resources");
                return resources == null ? null : new Resources(resources).Images.FirstOrDefault();
            }
        }

        // The image of the stamp's appearance, as PNG.
        public Stream Image
        {
            get
            {
                XImage image = AppearanceImage;
                if (image == null)
                    return null;
                var png = new MemoryStream();
                using (Bitmap bitmap = image.Decode())
                    bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;
                return png;
            }
            set { XImage.SetJpeg(AppearanceImage.Dict, XImage.ReadAll(value)); }
        }
    }
}

namespace Aspose.Pdf.Optimization
{
    public class OptimizationOptions
    {
        public bool LinkDuplcateStreams { get; set; }
        public bool RemoveUnusedObjects { get; set; }
        public bool RemoveUnusedStreams { get; set; }
        public bool AllowReusePageContent { get; set; }
        public bool UnembedFonts { get; set; }
        public ImageCompressionOptions ImageCompressionOptions { get; } = new ImageCompressionOptions();
    }

    public class ImageCompressionOptions
    {
        public ImageCompressionVersion Version { get; set; }
        public bool CompressImages { get; set; }
        public int ImageQuality { get; set; } = 100;
        public bool ResizeImages { get; set; }
        public int MaxResolution { get; set; } = 300;
    }

    public enum ImageCompressionVersion
    {
        Standard,
    }
}
