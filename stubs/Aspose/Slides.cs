// Stand-in for Aspose.Slides, which no registry here serves: only the members that PubMethod calls.
// The presentation is kept as slides of shapes; the Open XML SDK reads and writes it as a .pptx package
// with one slide master, one blank layout and one theme. No served package writes binary .ppt: a .ppt name gets the same .pptx package.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public class Presentation : System.IDisposable
    {
        const string Namespaces = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        const string EmptyTree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";

        readonly LayoutSlide layout = new LayoutSlide();

        public Presentation()
        {
            Slides = new SlideCollection();
            Slides.AddEmptySlide(layout);
        }

        // A shape with text becomes an AutoShape, any other an IShape.
        public Presentation(string path)
        {
            Slides = new SlideCollection();
            using (PresentationDocument pptx = PresentationDocument.Open(path, false))
            {
                PresentationPart part = pptx.PresentationPart;
                foreach (P.SlideId id in part.Presentation.SlideIdList?.Elements<P.SlideId>() ?? Enumerable.Empty<P.SlideId>())
                {
                    var slide = (Slide)Slides.AddEmptySlide(layout);
                    var tree = ((SlidePart)part.GetPartById(id.RelationshipId)).Slide.CommonSlideData.ShapeTree;
                    foreach (var element in tree.ChildElements.Where(e => !(e is P.NonVisualGroupShapeProperties || e is P.GroupShapeProperties)))
                    {
                        var body = (element as P.Shape)?.TextBody;
                        if (body == null)
                        {
                            slide.Shapes.List.Add(new Shape());
                            continue;
                        }
                        var shape = new AutoShape();
                        // Only the plain text of each paragraph is kept, joined by \r; the shape's
                        // position, size, fill, line and run formatting are dropped, whereas
                        // Aspose.Slides loads them.
                        shape.AddTextFrame(string.Join("\r", body.Elements<A.Paragraph>().Select(p => string.Concat(p.Descendants<A.Text>().Select(t => t.Text)))));
                        slide.Shapes.List.Add(shape);
                    }
                }
            }
        }

        public SlideCollection Slides { get; }

        // The slides are kept in memory and no file stays open, so there is nothing to release.
        public void Dispose() { }

        /// <summary>
        /// The format argument is ignored, so SaveFormat.Ppt also produces a .pptx package, whereas
        /// Aspose.Slides writes binary PowerPoint for it; every slide also gets the one blank
        /// layout whatever layout it was given.
        /// </summary>
        public void Save(string path, Export.SaveFormat format)
        {
            using (PresentationDocument pptx = PresentationDocument.Create(path, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
            {
                PresentationPart part = pptx.AddPresentationPart();
                SlideMasterPart master = part.AddNewPart<SlideMasterPart>("rIdMaster");
                ThemePart theme = master.AddNewPart<ThemePart>("rIdTheme");
                part.AddPart(theme, "rIdTheme");
                SlideLayoutPart layoutPart = master.AddNewPart<SlideLayoutPart>("rIdLayout");
                layoutPart.AddPart(master, "rIdMaster");
                var ids = new StringBuilder();
                for (int i = 0; i < Slides.Count; i++)
                {
                    SlidePart slidePart = part.AddNewPart<SlidePart>("rIdSlide" + i);
                    slidePart.AddPart(layoutPart, "rIdLayout");
                    // Only AutoShapes are written, so shapes read in as plain IShape are lost on
                    // save, unlike Aspose.Slides, which writes every shape back.
                    var shapes = ((Slide)Slides[i]).Shapes.List.OfType<AutoShape>().Select((s, n) => s.Xml(n + 2));
                    Feed(slidePart, $"<p:sld {Namespaces}><p:cSld><p:spTree>{EmptyTree}{string.Concat(shapes)}</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
                    ids.Append($"<p:sldId id=\"{256 + i}\" r:id=\"rIdSlide{i}\"/>");
                }
                Feed(part, $"<p:presentation {Namespaces}><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rIdMaster\"/></p:sldMasterIdLst>"
                    + (Slides.Count > 0 ? $"<p:sldIdLst>{ids}</p:sldIdLst>" : "")
                    + "<p:sldSz cx=\"9144000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
                Feed(master, $"<p:sldMaster {Namespaces}><p:cSld><p:spTree>{EmptyTree}</p:spTree></p:cSld>"
                    + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
                    + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rIdLayout\"/></p:sldLayoutIdLst></p:sldMaster>");
                Feed(layoutPart, $"<p:sldLayout {Namespaces} type=\"blank\"><p:cSld name=\"Blank\"><p:spTree>{EmptyTree}</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
                Feed(theme, ThemeXml());
            }
        }

        static void Feed(OpenXmlPart part, string xml) => part.FeedData(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        static string ThemeXml()
        {
            string colors = string.Concat(new[] { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" }
                .Select((name, i) => $"<a:{name}><a:srgbClr val=\"{(i % 2 == 0 ? "000000" : "FFFFFF")}\"/></a:{name}>"));
            string font = "<a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
            string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            string Three(string item) => string.Concat(Enumerable.Repeat(item, 3));
            return "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements>"
                + $"<a:clrScheme name=\"Office\">{colors}</a:clrScheme>"
                + $"<a:fontScheme name=\"Office\"><a:majorFont>{font}</a:majorFont><a:minorFont>{font}</a:minorFont></a:fontScheme>"
                + $"<a:fmtScheme name=\"Office\"><a:fillStyleLst>{Three(fill)}</a:fillStyleLst><a:lnStyleLst>{Three("<a:ln>" + fill + "</a:ln>")}</a:lnStyleLst>"
                + $"<a:effectStyleLst>{Three("<a:effectStyle><a:effectLst/></a:effectStyle>")}</a:effectStyleLst><a:bgFillStyleLst>{Three(fill)}</a:bgFillStyleLst></a:fmtScheme>"
                + "</a:themeElements></a:theme>";
        }
    }

    public interface ILayoutSlide { }

    class LayoutSlide : ILayoutSlide { }

    public class SlideCollection : IEnumerable<ISlide>
    {
        readonly List<ISlide> slides = new List<ISlide>();

        public int Count => slides.Count;

        public ISlide this[int index] => slides[index];

        public ISlide AddEmptySlide(ILayoutSlide layout)
        {
            var slide = new Slide(layout);
            slides.Add(slide);
            return slide;
        }

        public IEnumerator<ISlide> GetEnumerator() => slides.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ISlide
    {
        ShapeCollection Shapes { get; }
        ILayoutSlide LayoutSlide { get; }
    }

    class Slide : ISlide
    {
        internal Slide(ILayoutSlide layout) { LayoutSlide = layout; }

        public ShapeCollection Shapes { get; } = new ShapeCollection();

        public ILayoutSlide LayoutSlide { get; }
    }

    public class ShapeCollection : IEnumerable<IShape>
    {
        internal readonly List<IShape> List = new List<IShape>();

        // Place and size in points.
        public IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height)
        {
            // shapeType is ignored and every shape is saved as a rectangle, whereas Aspose.Slides
            // draws the shape type asked for.
            var shape = new AutoShape { X = x, Y = y, Width = width, Height = height };
            List.Add(shape);
            return shape;
        }

        public IEnumerator<IShape> GetEnumerator() => List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum ShapeType
    {
        Rectangle,
    }

    public interface IShape { }

    class Shape : IShape { }

    public interface IAutoShape : IShape
    {
        ShapeStyle ShapeStyle { get; }
        TextFrame AddTextFrame(string text);
    }

    public class AutoShape : IAutoShape
    {
        internal float X, Y, Width, Height;

        public ShapeStyle ShapeStyle { get; } = new ShapeStyle();

        public TextFrame TextFrame { get; private set; }

        public TextFrame AddTextFrame(string text) => TextFrame = new TextFrame { Text = text };

        // A rectangle in EMU (12700 to the point); a transparent colour is no fill or no line. Each line of the text is a paragraph.
        internal string Xml(int id)
        {
            string Fill(Color c) => c.A == 0 ? "<a:noFill/>" : $"<a:solidFill><a:srgbClr val=\"{c.R:X2}{c.G:X2}{c.B:X2}\"/></a:solidFill>";
            string text = TextFrame == null ? "" : "<p:txBody><a:bodyPr/><a:lstStyle/>" + string.Concat(TextFrame.Text.Replace("\r\n", "\r").Split('\r', '\n')
                .Select(line => $"<a:p><a:r><a:rPr lang=\"en-US\"/><a:t>{SecurityElement.Escape(line)}</a:t></a:r></a:p>")) + "</p:txBody>";
            return $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"Rectangle {id}\"/><p:cNvSpPr/><p:nvPr/></p:nvSpPr><p:spPr>"
                + $"<a:xfrm><a:off x=\"{(long)(X * 12700)}\" y=\"{(long)(Y * 12700)}\"/><a:ext cx=\"{(long)(Width * 12700)}\" cy=\"{(long)(Height * 12700)}\"/></a:xfrm>"
                + $"<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>{Fill(ShapeStyle.FillColor.Color)}<a:ln>{Fill(ShapeStyle.LineColor.Color)}</a:ln></p:spPr>{text}</p:sp>";
        }
    }

    public class TextFrame
    {
        public string Text { get; set; }
    }

    public class ShapeStyle
    {
        public ColorFormat FillColor { get; } = new ColorFormat();
        public ColorFormat LineColor { get; } = new ColorFormat();
    }

    public class ColorFormat
    {
        public Color Color { get; set; }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt,
        Pptx,
    }
}
