// Stand-in for Aspose.Words, which no registry here serves: only the members that PubMethod calls.
// The document is kept as sections of paragraphs of runs; NPOI's XWPF reads and writes it as a .docx package.
// No served package writes binary .doc: a .doc name gets the same .docx package.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;

namespace Aspose.Words
{
    public class Document
    {
        public List<Section> Sections { get; } = new List<Section>();

        public Document()
        {
            Sections.Add(new Section());
            Sections[0].Body.AppendChild(new Paragraph(this));
        }

        public Document(string path)
        {
            // The file is always read as a .docx package, so a binary .doc cannot be opened,
            // whereas Aspose.Words loads both.
            XWPFDocument docx;
            using (FileStream stream = File.OpenRead(path))
                docx = new XWPFDocument(stream);
            var section = new Section();
            Sections.Add(section);
            // Only paragraphs directly in the body are read, so tables and their text are skipped,
            // unlike in Aspose.Words.
            foreach (XWPFParagraph source in docx.Paragraphs)
            {
                var paragraph = new Paragraph(this);
                // Any alignment but centre, right and justified included, becomes Left, whereas
                // Aspose.Words keeps each alignment.
                paragraph.ParagraphFormat.Alignment = source.Alignment == NPOI.XWPF.UserModel.ParagraphAlignment.CENTER ? ParagraphAlignment.Center : ParagraphAlignment.Left;
                foreach (XWPFRun run in source.Runs)
                {
                    var text = new Run(this, run.Text);
                    text.Font.Size = run.FontSize;
                    text.Font.Bold = run.IsBold;
                    paragraph.AppendChild(text);
                }
                section.Body.AppendChild(paragraph);
                if (source.GetCTP().pPr?.sectPr != null)
                {
                    section = new Section();
                    Sections.Add(section);
                }
            }
        }

        public Section FirstSection => Sections[0];

        // Each paragraph's text followed by its paragraph mark.
        public string GetText() =>
            string.Concat(Sections.SelectMany(s => s.Body.ChildNodes.OfType<Paragraph>())
                .Select(p => string.Concat(p.ChildNodes.OfType<Run>().Select(r => r.Text)) + "\r"));

        public void Save(string path)
        {
            var docx = new XWPFDocument();
            for (int s = 0; s < Sections.Count; s++)
            {
                XWPFParagraph last = null;
                foreach (Paragraph paragraph in Sections[s].Body.ChildNodes.OfType<Paragraph>())
                {
                    last = docx.CreateParagraph();
                    last.Alignment = paragraph.ParagraphFormat.Alignment == ParagraphAlignment.Center ? NPOI.XWPF.UserModel.ParagraphAlignment.CENTER : NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                    foreach (Run run in paragraph.ChildNodes.OfType<Run>())
                    {
                        XWPFRun target = last.CreateRun();
                        if (run.Text == "\f")
                            target.AddBreak(NPOI.XWPF.UserModel.BreakType.PAGE);
                        else
                            target.SetText(run.Text);
                        target.IsBold = run.Font.Bold;
                        if (run.Font.Size > 0)
                            target.FontSize = run.Font.Size;
                    }
                }
                // Every section but the last ends in a paragraph that carries its properties; the next one starts a new page.
                if (s < Sections.Count - 1)
                    (last ?? docx.CreateParagraph()).GetCTP().AddNewPPr().sectPr = new CT_SectPr();
            }
            using (FileStream stream = File.Create(path))
                docx.Write(stream);
        }
    }

    // Writes at the end of the document.
    public class DocumentBuilder
    {
        readonly Document doc;

        public DocumentBuilder(Document doc) { this.doc = doc; }

        public void InsertBreak(BreakType breakType)
        {
            Section last = doc.Sections[doc.Sections.Count - 1];
            if (breakType == BreakType.SectionBreakNewPage)
            {
                var section = new Section();
                section.Body.AppendChild(new Paragraph(doc));
                doc.Sections.Add(section);
            }
            else
            {
                Paragraph paragraph = last.Body.ChildNodes.OfType<Paragraph>().LastOrDefault() ?? (Paragraph)last.Body.AppendChild(new Paragraph(doc));
                paragraph.AppendChild(new Run(doc, "\f"));
            }
        }
    }

    public enum BreakType
    {
        PageBreak,
        SectionBreakNewPage,
    }

    public class Section
    {
        public Body Body { get; } = new Body();
    }

    public enum NodeType
    {
        Paragraph,
        Run,
    }

    public abstract class Node
    {
        public abstract NodeType NodeType { get; }
    }

    public class Body
    {
        internal readonly List<Node> ChildNodes = new List<Node>();

        public Node FirstChild => ChildNodes.FirstOrDefault();

        public Node AppendChild(Node node)
        {
            ChildNodes.Add(node);
            return node;
        }

        public Node RemoveChild(Node node)
        {
            ChildNodes.Remove(node);
            return node;
        }
    }

    public class Paragraph : Node
    {
        public Paragraph(Document doc) { }

        public override NodeType NodeType => NodeType.Paragraph;

        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        public List<Node> ChildNodes { get; } = new List<Node>();

        public Node AppendChild(Node node)
        {
            ChildNodes.Add(node);
            return node;
        }
    }

    public class ParagraphFormat
    {
        public ParagraphAlignment Alignment { get; set; }
    }

    public enum ParagraphAlignment
    {
        Left,
        Center,
    }

    public class Run : Node
    {
        public Run(Document doc, string text) { Text = text ?? ""; }

        public override NodeType NodeType => NodeType.Run;

        internal string Text { get; }

        public Font Font { get; } = new Font();
    }

    public class Font
    {
        public double Size { get; set; }
        public bool Bold { get; set; }
    }
}
