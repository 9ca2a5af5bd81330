/*
 * xUnit facts that call the static helpers on pubMethod and check their results on disk, in
 * strings or in return values. Each fact writes its files under one fresh temp folder, made
 * through the helper Write where a file is needed. ProgramsAndShellCommandsRun starts /bin/sh and
 * expects shell syntax such as &&, > and "$@" to work, so that fact needs a POSIX shell.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Common.Define;
using PubMethod;
using Xunit;

public class HelperTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each fact, so every fact gets a folder of its
    /// own, named with a new Guid.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pubmethod-files-" + Guid.NewGuid())).FullName;

    /// <summary>
    /// Creates any missing parent folders first, so a name with separators such as
    /// "src/sub/two.txt" works; an existing file is overwritten.
    /// </summary>
    string Write(string name, string text)
    {
        string path = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void FilesAreCopiedRenamedAndDeleted()
    {
        string source = Write("a.txt", "abc");
        // Neither "new" nor "deeper" exists yet, so copyFileCMD is expected to create the missing
        // folders on the way.
        string copy = Path.Combine(dir, "new", "deeper", "b.txt");
        pubMethod.copyFileCMD(source, copy);
        Assert.Equal("abc", File.ReadAllText(copy));

        // The rename target already exists with other text, so RenameFile is expected to replace
        // it rather than fail.
        string target = Write("c.txt", "old");
        pubMethod.RenameFile(copy, target);
        Assert.Equal("abc", File.ReadAllText(target));
        Assert.False(File.Exists(copy));

        pubMethod.deleteFile(target);
        // A second delete of a file that is already gone must not throw.
        pubMethod.deleteFile(target);
        Assert.False(File.Exists(target));
    }

    [Fact]
    public void FoldersAreMadeCopiedCountedAndDeleted()
    {
        string source = Path.Combine(dir, "src");
        pubMethod.createDirectory(Path.Combine(source, "sub"));
        // The two files hold 5 and 3 bytes, which the size checks below rely on.
        Write("src/one.txt", "12345");
        Write("src/sub/two.txt", "123");
        string dest = Path.Combine(dir, "dest");

        pubMethod.CopyDireToDire(source, dest);

        Assert.Equal("123", File.ReadAllText(Path.Combine(dest, "sub", "two.txt")));
        // Files in subfolders count too: one.txt plus sub/two.txt gives 2.
        Assert.Equal(2, pubMethod.GetDirectoryFileSize(dest));
        // 5 bytes + 3 bytes = 8.
        Assert.Equal(8, pubMethod.GetDirectorySize(dest));
        Assert.Equal(5, pubMethod.GetFileSize(Path.Combine(dest, "one.txt")));
        // A missing file gives 0 rather than an exception.
        Assert.Equal(0, pubMethod.GetFileSize(Path.Combine(dest, "none.txt")));
        pubMethod.DeleteFolder(dest);
        Assert.False(Directory.Exists(dest));
        // A folder that no longer exists also gives 0.
        Assert.Equal(0, pubMethod.GetDirectorySize(dest));
    }

    [Fact]
    public void TempFoldersLogsAndUtf16TextAreWritten()
    {
        string work = pubMethod.getTempWorkDir();
        Assert.True(Directory.Exists(work));
        // The work folder sits directly inside getTempDir, and each call below makes a different
        // one.
        Assert.Equal(pubMethod.getTempDir(), Path.GetDirectoryName(work));
        Assert.NotEqual(work, pubMethod.getTempWorkDir());

        // Both calls name the same log file, so the second entry is expected to be appended, not
        // to overwrite the first.
        pubMethod.writelog(Path.Combine(dir, "job.log"), "first");
        pubMethod.writelog(Path.Combine(dir, "job.log"), "second");
        // The log is expected in a PdfCtrlLogs folder inside the folder of the given path, not at
        // the path itself.
        string[] log = File.ReadAllLines(Path.Combine(dir, "PdfCtrlLogs", "job.log"));
        Assert.Equal(2, log.Length);
        // Each entry is expected to end with its text right after a closing bracket.
        Assert.EndsWith("]second", log[1]);

        string utf16 = Path.Combine(dir, "be.txt"), utf8 = Path.Combine(dir, "u8.txt");
        // GetBytes writes no byte-order mark, so the input is bare big-endian UTF-16.
        File.WriteAllBytes(utf16, Encoding.BigEndianUnicode.GetBytes("水印 text"));
        pubMethod.utf16TxtToUtf8(utf16, utf8);
        // The output is expected to be the exact UTF-8 bytes, with no byte-order mark in front.
        Assert.Equal(Encoding.UTF8.GetBytes("水印 text"), File.ReadAllBytes(utf8));
    }

    [Fact]
    public void PathsAndNamesAreSplitCutAndCleaned()
    {
        // Backslashes become '/' and the last part is dropped.
        Assert.Equal("a/b", pubMethod.getDirName("a\\b\\c.txt"));
        // The leading '/' is kept with the file name.
        Assert.Equal("/c.txt", pubMethod.getFileName("a\\b\\c.txt"));
        // ASCII square brackets are expected to become the full-width brackets 【 】.
        Assert.Equal("【1】.pdf", pubMethod.ReplaceFileNameStr("[1].pdf"));
        Assert.Equal("png", pubMethod.picFormat("png"));
        // The check is case-sensitive: only "png" itself is kept, and "PNG" or an empty string
        // gives "jpg".
        Assert.Equal("jpg", pubMethod.picFormat("PNG"));
        Assert.Equal("jpg", pubMethod.picFormat(""));

        // With no limit given, the folder and the name are simply joined with '/'.
        Assert.Equal("/out/short.pdf", pubMethod.SubFilePathStr("/out", "short.pdf"));
        // The full path "/out/0123456789.pdf" is cut to its first 9 characters, "/out/0123", which
        // drops the extension.
        Assert.Equal("/out/0123", pubMethod.SubFilePathStr("/out", "0123456789.pdf", 0, 9));
        // The folder and the extension stay, and the name loses characters from its front until
        // the whole path is 10 long: "/out/" (5) + "9" (1) + ".pdf" (4).
        Assert.Equal("/out/9.pdf", pubMethod.SubFilePathStr("/out", "0123456789.pdf", 1, 10));
        // The folder alone is already 14 characters, over the limit of 10, so the path is expected
        // back whole.
        Assert.Equal("/a-long-folder/x.pdf", pubMethod.SubFilePathStr("/a-long-folder", "x.pdf", 1, 10));
    }

    [Fact]
    public void ParameterStringsAreSplitByPosition()
    {
        string[] values = { "keep0", "keep1", "keep2" };
        pubMethod.commonAnalyzeSplitStr("a,,c,d", ',', values);
        // An empty piece leaves that slot's old value, and a piece past the end of the array ("d")
        // is ignored.
        Assert.Equal(new[] { "a", "keep1", "c" }, values);

        pubMethod.AnalyzeRotateInfoSplitStr("x.pdf|90", '|', out string file, out int degree);
        Assert.Equal(("x.pdf", 90), (file, degree));
        pubMethod.AnalyzeRotateInfoSplitStr("y.pdf|right", '|', out file, out degree);
        // A degree that is not a number gives 0.
        Assert.Equal(("y.pdf", 0), (file, degree));

        pubMethod.AnalyzePageInfoSplitStr("A4;landscape;10;extra", ';', out string size, out string orientation, out string edge);
        // A fourth field is ignored.
        Assert.Equal(("A4", "landscape", "10"), (size, orientation, edge));
        pubMethod.AnalyzePageInfoSplitStr("", ';', out size, out orientation, out edge);
        // An empty string gives an empty string for every part.
        Assert.Equal(("", "", ""), (size, orientation, edge));
    }

    [Fact]
    public void HashesAndTimeStampsAreComputed()
    {
        // The full hash is lowercase hex.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", pubMethod.Md5("abc", 32));
        // The 16-character form is the middle of the 32-character hash, characters 8 to 23, in
        // uppercase.
        Assert.Equal("3CD24FB0D6963F7D", pubMethod.Md5("abc", 16));
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The stamp is Unix seconds; the range allows for the clock ticking between the two reads.
        Assert.InRange(long.Parse(pubMethod.GetTimeStamp()), now - 1, now + 2);
    }

    [Fact]
    public void BitmapsAreTurnedAndMeasuredAndMemoryIsReleased()
    {
        string path = Path.Combine(dir, "pic.png");
        using (var bitmap = new Bitmap(30, 10))
        {
            // A 90° turn swaps the sides of a new bitmap, 30×10 into 10×30, and leaves the source
            // as it was.
            pubMethod.BitmapFlip(bitmap, (int)EnumImgRotate.ROTATE_90, out Bitmap turned);
            Assert.Equal(new Size(10, 30), turned.Size);
            Assert.Equal(new Size(30, 10), bitmap.Size);
            bitmap.Save(path);
        }
        int width = 0, height = 0;
        Assert.True(pubMethod.GetPicResolution(path, ref width, ref height));
        Assert.Equal((30, 10), (width, height));
        // A missing file gives false.
        Assert.False(pubMethod.GetPicResolution(Path.Combine(dir, "none.png"), ref width, ref height));

        // The call is only expected not to throw.
        pubMethod.memoryDispose(this);
    }

    [Fact]
    public void ProgramsAndShellCommandsRun()
    {
        // "_" fills $0 for sh -c, so "$@" holds the two arguments that follow; each is expected to
        // arrive whole, with its space and quotes intact.
        Assert.Equal("[a b][say \"hi\"]", pubMethod.StartProcessOut("/bin/sh", "-c", "printf '[%s]' \"$@\"", "_", "a b", "say \"hi\""));
        string started = Path.Combine(dir, "started.txt");
        pubMethod.StartProcess("/bin/sh", "-c", "printf '%s' \"$1\" > \"$2\"", "_", "a \"b\"", started);
        Assert.Equal("a \"b\"", File.ReadAllText(started));

        // The text goes through a shell, so && works, and all of stdout comes back, including the
        // newlines.
        Assert.Equal("one\ntwo\n", pubMethod.cmdOut("echo one && echo two"));
        string written = Path.Combine(dir, "cmd.txt");
        // A shell runs the text, so the > redirection writes the file.
        pubMethod.ExecuteCMDMath("echo done > " + written);
        Assert.Equal("done\n", File.ReadAllText(written));
    }
}
