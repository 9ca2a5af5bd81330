/*
 * xUnit tests of pubMethod.TextToFile, which splits its text into blocks at "/#/" and writes a
 * Word, PowerPoint or Excel file chosen by the extension, and of readFileText, which counts the
 * characters it reads back. Word and PowerPoint files are read back with NPOI, the Open XML SDK or
 * the Aspose stubs, and an .xls book is built with NPOI to test counting. The .doc and .ppt cases
 * expect the same package format as .docx and .pptx.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XWPF.UserModel;
using NPOI.XSSF.UserModel;
using PubMethod;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

public class OfficeTests
{
    /// <summary>
    /// The folder is static, so every test in the class shares it; each test uses its own file
    /// name.
    /// </summary>
    static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pubmethod-office-" + Guid.NewGuid())).FullName;

    [Theory]
    [InlineData("titled.docx")]
    [InlineData("titled.doc")]
    public void WordExportWritesATitledSectionPerBlock(string name)
    {
        string path = Path.Combine(Dir, name);

        // The second argument holds one title per block, split at the same "/#/" marker; 0 means
        // success.
        Assert.Equal(0, pubMethod.TextToFile("first/#/second", path, "T1/#/T2"));

        XWPFDocument docx;
        using (FileStream stream = File.OpenRead(path))
            docx = new XWPFDocument(stream);
        var paragraphs = docx.Paragraphs;
        // Each block becomes its title, an empty paragraph and then its text.
        Assert.Equal(new[] { "T1", "", "first", "T2", "", "second" }, paragraphs.Select(p => p.Text));
        Assert.NotNull(paragraphs[2].GetCTP().pPr?.sectPr);
        // Only the first block's last paragraph carries section properties; the last section's
        // properties are not held by any paragraph.
        Assert.Equal(1, paragraphs.Count(p => p.GetCTP().pPr?.sectPr != null));
        foreach (XWPFParagraph title in new[] { paragraphs[0], paragraphs[3] })
        {
            Assert.Equal(ParagraphAlignment.CENTER, title.Alignment);
            Assert.True(title.Runs[0].IsBold);
            Assert.Equal(24, title.Runs[0].FontSize);
        }
        // 21 = 15 characters of text ("T1", "first", "T2", "second") plus one for each of the six
        // paragraphs.
        Assert.Equal(21, pubMethod.readFileText(path));
    }

    [Fact]
    public void WordExportGivesABlockWithoutATitleNone()
    {
        string path = Path.Combine(Dir, "untitled.docx");

        // There is only one title for two blocks.
        Assert.Equal(0, pubMethod.TextToFile("a/#/b", path, "T1"));

        var doc = new Aspose.Words.Document(path);
        Assert.Equal(2, doc.Sections.Count);
        // The first block gets the title and the empty paragraph; the second block has text only.
        Assert.Equal("T1\r\ra\rb\r", doc.GetText());
    }

    [Theory]
    [InlineData("slides.pptx")]
    [InlineData("slides.ppt")]
    public void PowerPointExportWritesASlidePerBlock(string name)
    {
        string path = Path.Combine(Dir, name);

        Assert.Equal(0, pubMethod.TextToFile("one/#/two/#/three", path));

        using (PresentationDocument pptx = PresentationDocument.Open(path, false))
        {
            // The package must pass Open XML schema validation with no errors, the .ppt name
            // included.
            Assert.Empty(new OpenXmlValidator().Validate(pptx));
            PresentationPart part = pptx.PresentationPart;
            var texts = part.Presentation.SlideIdList.Elements<P.SlideId>()
                .Select(id => string.Concat(((SlidePart)part.GetPartById(id.RelationshipId)).Slide.Descendants<A.Text>().Select(t => t.Text)));
            Assert.Equal(new[] { "one", "two", "three" }, texts);
        }
        // 11 = "one" (3) + "two" (3) + "three" (5); nothing is added per slide.
        Assert.Equal(11, pubMethod.readFileText(path));
    }

    [Fact]
    public void ExcelExportWritesEveryLineDownColumnA()
    {
        string path = Path.Combine(Dir, "lines.xlsx");

        // A "\r\n" inside a block starts a new row as well, and the next block goes on down the
        // same column.
        Assert.Equal(0, pubMethod.TextToFile("a\r\nbb/#/ccc", path));

        using (FileStream stream = File.OpenRead(path))
        {
            ISheet sheet = new XSSFWorkbook(stream).GetSheetAt(0);
            Assert.Equal(new[] { "a", "bb", "ccc" }, Enumerable.Range(0, 3).Select(r => sheet.GetRow(r).GetCell(0).StringCellValue));
        }
        // 6 = 1 + 2 + 3 characters.
        Assert.Equal(6, pubMethod.readFileText(path));
    }

    [Fact]
    public void ExcelCountReadsXlsCellsAsShownAndAddsNothingForAnEmptySheet()
    {
        string path = Path.Combine(Dir, "shown.xls");
        var book = new HSSFWorkbook();
        book.CreateSheet("text").CreateRow(0).CreateCell(0).SetCellValue("abc");
        IRow row = book.CreateSheet("number").CreateRow(2);
        row.CreateCell(3).SetCellValue(12.5);
        row.CreateCell(4).SetCellFormula("D3*2");
        book.CreateSheet("empty");
        using (FileStream stream = File.Create(path))
            book.Write(stream);

        // 3 for "abc", 4 for "12.5" and 2 for "25", the result of D3*2 = 12.5 × 2; the empty sheet
        // adds 0.
        Assert.Equal(3 + 4 + 2, pubMethod.readFileText(path));
    }
}
