/*
 * Static helpers used by the document-conversion code, covering file and folder housekeeping,
 * counting text characters in PDF, Word, PowerPoint, Excel and plain text files, and writing text
 * blocks back out in those formats. readFileText and TextToFile dispatch on the file extension to
 * per-format readers and writers, each of which opens an Aspose document, walks it, and saves or
 * disposes it. Other members launch external processes and wait for them, split delimited strings
 * into positional values, hash strings with MD5, rotate bitmaps and trim the process working set.
 * Apart from the imported Win32 function, every member is a static method, and none passes data to
 * another through fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Management;
using System.Drawing.Imaging;
using Aspose.Pdf.Annotations;
using Common.Define;
using System.Security.Cryptography.X509Certificates;
namespace PubMethod
{
    public class pubMethod
    {
        /// <summary>
        /// Used only by memoryDispose; passing -1 for both sizes asks Windows to trim the process
        /// working set as far as it can.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
        /// <summary>
        /// 从文件列表中获取对应的具体的值
        /// </summary>
        /// <param name="strFilelist"></param>
        /// <param name="cSeparator"></param>
        /// <param name="arrayInfo"></param>
        public static void commonAnalyzeSplitStr(string strFilelist, char cSeparator, params string[] arrayInfo)
        {
            // A null or empty list, or a null target array, changes nothing. Results come back
            // through the array, so callers must pass an array they keep; listing separate strings
            // builds a temporary array whose contents the caller never sees.
            if (string.IsNullOrEmpty(strFilelist) || null == arrayInfo)
            {
                return;
            }
            string[] list = strFilelist.Split(cSeparator);
            // Piece n goes to slot n, and pieces beyond the array are ignored. For "a||c" split on
            // '|' into three slots, slot 0 becomes "a", slot 1 keeps its old value and slot 2
            // becomes "c".
            for (int n = 0; (n < list.Length) && (n < arrayInfo.Length); n++)
            {
                if (string.IsNullOrEmpty(list[n]))
                {
                    continue;
                }
                arrayInfo[n] = list[n];
            }
        }

        /// <summary>
        /// 设置文件为非正常文件
        /// </summary>
        /// <param name="aFilePath"></param>
        public static void SetFileAttributes(string aFilePath)
        {
            // The attribute set's text form contains "Hidden" when that flag is among the file's
            // attributes.
            if (File.GetAttributes(aFilePath).ToString().IndexOf("Hidden") == -1)
            {
                // SetAttributes replaces the whole set, so the file ends up with Hidden as its
                // only attribute and loses flags such as ReadOnly or Archive.
                File.SetAttributes(aFilePath, FileAttributes.Hidden);
            }
        }
        /// <summary>
        /// Copies with overwrite after creating the destination folder; any failure, including a
        /// missing source, is swallowed, so callers cannot tell whether the copy happened.
        /// </summary>
        public static void copyFileCMD(string path1, string path2)
        {
            try
            {
                string destDir = Path.GetDirectoryName(path2);
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }
                File.Copy(path1, path2, true);
            }
            catch { }
        }
        public static string GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional seconds
            // to the nearest whole value instead of truncating them.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public static string getTempDir()
        {
            // The TEMP folder sits under the application's base directory, not the system temp
            // path, and is created on first use.
            string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            return tempDir;
        }
        public static string getTempWorkDir()
        {
            // Each call makes a new GUID-named subfolder, so separate jobs get separate work
            // areas; nothing here deletes them.
            string tempDir = Path.Combine(getTempDir(), Guid.NewGuid().ToString());
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            return tempDir;
        }

        /// <summary>
        /// 文件重命名
        /// </summary>
        /// <param name="olderName">原文件名称</param>
        /// <param name="newName">新文件名称</param>
        public static void RenameFile(string olderName, string newName)
        {
            // An existing target is deleted first because File.Move does not overwrite; if the
            // move then fails, the old target is already gone.
            if (File.Exists(newName))
            {
                File.Delete(newName);
            }
            File.Move(olderName, newName);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void deleteFile(string filePath)
        {
            // A missing file and a failed delete are both ignored.
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch { }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="dir"></param>
        public static void createDirectory(string dir)
        {
            try
            {
                // Creation errors such as an invalid path or denied access are ignored, so the
                // folder may still not exist afterwards.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch { }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="folderName"></param>
        public static void DeleteFolder(string folderName)
        {
            try
            {
                // Deletes the folder with all its contents; errors such as locked files are
                // swallowed and can leave it partly deleted.
                if (Directory.Exists(folderName))
                {
                    Directory.Delete(folderName, true);
                }
            }
            catch { }
        }

        public static int readPdfTextLen(String path)
        {
            int retLen = 0;
            var document = new Aspose.Pdf.Document(path);
            // One absorber visits each page in turn (Aspose pages are 1-based), and the lengths of
            // the text fragments it holds after each visit are added up.
            Aspose.Pdf.Text.TextFragmentAbsorber textFragmentAbsorber = new Aspose.Pdf.Text.TextFragmentAbsorber();
            for (int pageNumber = 1; pageNumber <= document.Pages.Count; pageNumber++)
            {
                textFragmentAbsorber.Visit(document.Pages[pageNumber]);
                foreach (Aspose.Pdf.Text.TextFragment textFragment in textFragmentAbsorber.TextFragments)
                {
                    retLen += textFragment.Text.Length;
                }

            }
            document.Dispose();
            return retLen;
        }
        public static int readWordText(String path)
        {

            var document = new Aspose.Words.Document(path);
            // Counts every character GetText returns for the whole document, which includes the
            // characters marking paragraph and section ends.
            return document.GetText().Length;
        }
        public static int readPPTText(String path)
        {
            int retLen = 0;
            Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation(path);
            foreach (Aspose.Slides.ISlide slide in presentation.Slides)
            {
                foreach (Aspose.Slides.IShape shape in slide.Shapes)
                {
                    // Only AutoShape text frames count; text in tables, groups or other shape
                    // types is not included.
                    if (shape is Aspose.Slides.AutoShape)
                    {
                        Aspose.Slides.AutoShape autoShape = (Aspose.Slides.AutoShape)shape;
                        if (autoShape.TextFrame != null)
                        {
                            retLen += autoShape.TextFrame.Text.Length;
                        }
                    }
                }
            }
            presentation.Dispose();

            return retLen;
        }
        public static int readExcelText(String path)
        {
            int retLen = 0;
            Aspose.Cells.Workbook extWorkBook = new Aspose.Cells.Workbook(path);

            foreach (Aspose.Cells.Worksheet sheet in extWorkBook.Worksheets)
            {

                Aspose.Cells.Cells cells = sheet.Cells;
                // MaxDataRow and MaxDataColumn are inclusive indices, hence the <= loops; every
                // cell in that rectangle is read, and empty cells add zero.
                int rows = cells.MaxDataRow;
                int columns = cells.MaxDataColumn;

                for (int row = 0; row <= rows; row++)
                {
                    for (int col = 0; col <= columns; col++)
                    {
                        string strItem = cells[row, col].StringValue;
                        retLen += strItem.Length;
                    }
                }
            }
            extWorkBook.Dispose();


            return retLen;
        }
        public static int readFileText(String path)
        {
            
            // The extension after the last dot is matched case-sensitively, so "REPORT.PDF" yields
            // 0, as does a path without a dot, where the whole path becomes the extension.
            string ext = path.Substring(path.LastIndexOf(".") + 1);
            int retLen = 0;
            switch (ext)
            {
                case "pdf" :
                    retLen = PubMethod.pubMethod.readPdfTextLen(path);
                    break;
                case "doc":
                case "docx":
                    retLen = PubMethod.pubMethod.readWordText(path);
                    break;
                case "ppt":
                case "pptx":
                    retLen = PubMethod.pubMethod.readPPTText(path);
                    break;
                case "xlsx":
                case "xls":
                    retLen = PubMethod.pubMethod.readExcelText(path);
                    break;
                case "txt":
                    // For text files the count is the length of the decoded string, not the byte
                    // size.
                    retLen = System.IO.File.ReadAllText(path).Length;
                    break;
            }
            return retLen;
        }



        /// <summary>
        /// 开始同步执行
        /// </summary>
        public static void StartProcess(string runFilePath, params string[] args)
        {
            string argname = "";
            foreach (string arg in args)
            {
                // Each argument is wrapped in double quotes with embedded quotes
                // backslash-escaped, and null counts as empty; the arguments a b and x"y become "a
                // b" "x\"y".
                argname += "\"" + (arg ?? "").Replace("\"", "\\\"") + "\" ";
            }
            argname = argname.Trim();
            using (Process proc = Process.Start(new ProcessStartInfo(runFilePath, argname)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                CreateNoWindow = true,
            }))
            {
                // The caller blocks until the child exits; the exit code is not checked.
                proc.WaitForExit();
            }

        }
        /// <summary>
        /// 开始同步执行，并截获输出
        /// </summary>
        public static string StartProcessOut(string runFilePath, params string[] args)
        {
            string argname = "";
            foreach (string arg in args)
            {
                argname += "\"" + (arg ?? "").Replace("\"", "\\\"") + "\" ";
            }
            argname = argname.Trim();
            using (Process proc = Process.Start(new ProcessStartInfo(runFilePath, argname)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }))
            {
                // Standard output is read to the end before WaitForExit, since waiting first can
                // hang once the child fills the pipe; standard error is not redirected.
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Runs the text through cmd.exe with /C so cmd exits after the one command, and returns
        /// its standard output, read before waiting for the same reason as in StartProcessOut.
        /// </summary>
        public static string cmdOut(string command)
        {

            // The command goes through cmd.exe unquoted, so shell metacharacters in it are
            // interpreted.
            using (Process proc = Process.Start(new ProcessStartInfo("cmd.exe", "/S /C " + command)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }))
            {
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return output;
            }
        }

        public static void ExecuteCMDMath(string command, string folder = "")
        {
            // The command runs on a new thread that is joined at once, so the caller still blocks
            // until cmd exits; with UseShellExecute true no output is captured.
            var t = new Thread(() =>
            {
                using (Process proc = Process.Start(

                    new ProcessStartInfo("cmd.exe", "/S /C " + command)
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = true,
                        CreateNoWindow = true,
                    }

                    ))
                {
                    proc.WaitForExit();
                }

            });
            t.Start();
            t.Join();

        }


        public static string picFormat(string imgExt)
        {
            // Only these lowercase extensions without a dot are accepted; anything else, including
            // null, "jpeg" or "PNG", maps to "jpg".
            List<string> imgList = new List<string>(new string[] { "bmp", "emf", "gif", "jpg", "png", "tif", "wmf" });
            string ext = "";
            if (!string.IsNullOrEmpty(imgExt))
            {

                if (imgList.Contains(imgExt))
                {
                    ext = imgExt;
                }
                else
                {
                    ext = "jpg";
                }
            }
            else
            {
                ext = "jpg";
            }
            return ext;
        }
        public static void utf16TxtToUtf8(string path1, string path2)
        {
            // The source bytes are decoded as big-endian UTF-16 and re-encoded as UTF-8; a
            // little-endian file would decode into different characters.
            Encoding oldEncoding = System.Text.Encoding.GetEncoding("utf-16be");
            byte[] data1 = File.ReadAllBytes(path1);
            byte[] arrByte = Encoding.Convert(oldEncoding, Encoding.UTF8, data1);
            string content = System.Text.Encoding.UTF8.GetString(arrByte);
            // File.WriteAllText without an encoding argument writes UTF-8 without a byte order
            // mark.
            File.WriteAllText(path2, content);
        }
        /// <summary>
        /// 计算MD5
        /// </summary>
        /// <param name="strWait"></param>
        /// <param name="intLen"></param>
        /// <returns></returns>
        public static string Md5(string strWait, int intLen)
        {
            if (intLen == 16)
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // For length 16 the hex of hash bytes 4 to 11 is used: 8 bytes times 2 digits
                // gives 16 uppercase characters once BitConverter's dashes are removed.
                return BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding("utf-8").GetBytes(strWait)), 4, 8).Replace("-", "");
            }
            else
            {
                // Any other length returns the full 32-character lowercase hex of all 16 bytes, so
                // the two forms differ in letter case as well as length.
                StringBuilder stringBuider = new StringBuilder(32);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] array = md5.ComputeHash(Encoding.GetEncoding("utf-8").GetBytes(strWait));
                for (int i = 0; i < array.Length; i++)
                {
                    stringBuider.Append(array[i].ToString("x").PadLeft(2, '0'));
                }
                return stringBuider.ToString();
            }

        }

        public static void writelog(string fileName, string strLogInfo)
        {
            try
            {
                /***获取保存路径*/
                string logDir = Path.Combine(Path.GetDirectoryName(fileName), "PdfCtrlLogs");
                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }
                // The log goes to a PdfCtrlLogs folder beside the given path, under the same file
                // name. Each entry is appended on its own line after a bracketed local-time stamp,
                // and any failure drops the entry silently.
                string FilePath = Path.Combine(logDir, Path.GetFileName(fileName));
                using (StreamWriter sw = new StreamWriter(FilePath, true))
                {
                    sw.WriteLine("[" + DateTime.Now.ToLocalTime().ToString() + "]" + strLogInfo);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch { }
        }


        /// <summary>
        /// 获取目录下文件个数
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public static int GetDirectoryFileSize(string dirPath)
        {
            // Counts files, not bytes, through all subfolders; a missing folder gives 0, and a
            // folder that cannot be read adds only what was counted before the error.
            int num = 0;
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    return 0;
                }
                string[] fileNames = Directory.GetFiles(dirPath);
                num += fileNames.Length;

                string[] dirNames = Directory.GetDirectories(dirPath);
                foreach (string dirName in dirNames)
                {
                    num += GetDirectoryFileSize(dirName);
                }
            }
            catch { }
            return num;

        }

        /// <summary>
        /// 获取目录大小
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public static long GetDirectorySize(string dirPath)
        {
            // Sums file lengths in bytes over the folder and every subfolder; an unreadable part
            // adds only what was summed before the failure.
            long size = 0;
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    return 0;
                }
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                FileInfo[] fi = dir.GetFiles();
                foreach (FileInfo f in fi)
                {
                    size += f.Length;

                }
                DirectoryInfo[] di = dir.GetDirectories();
                if (di.Length > 0)
                {
                    for (int i = 0; i < di.Length; i++)
                    {
                        size += GetDirectorySize(di[i].FullName);
                    }
                }
            }
            catch { }
            return size;

        }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static long GetFileSize(string filePath)
        {
            // A missing file and an access error both return 0, so 0 does not distinguish them
            // from an empty file.
            long size = 0;
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo fi = new FileInfo(filePath);
                    size = fi.Length;
                }
            }
            catch { }
            return size;
        }

        public static string getDirName(string path)
        {
            // Backslashes become slashes before the search, so the result always uses '/'; a path
            // without any separator makes LastIndexOf return -1 and Substring throw.
            path = path.Replace('\\', '/');

            int slashIndex = path.LastIndexOf('/');

            // For C:\a\b.pdf this returns "C:/a".
            return path.Substring(0, slashIndex);
        }

        public static string getFileName(string path)
        {
            path = path.Replace('\\', '/');

            int slashIndex = path.LastIndexOf('/');

            // The result starts at the separator, so C:\a\b.pdf gives "/b.pdf" with the slash
            // kept; a path without a separator throws as in getDirName.
            return path.Substring(slashIndex);
        }

        public static bool GetPicResolution(string strImgPath,
            ref int nHResolution, ref int nVResolution)
        {
            bool bRet = true;
            try
            {
                Bitmap image = new System.Drawing.Bitmap(strImgPath);
                // The values filled in are the bitmap's pixel width and height; false means the
                // file could not be loaded as a bitmap.
                nHResolution = image.Width;
                nVResolution = image.Height;
                image.Dispose();
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// 过滤非法字符串
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public static string ReplaceFileNameStr(string strFileName)
        {
            // Square brackets become the full-width brackets 【 and 】; nothing else changes.
            strFileName = strFileName.Replace("[", "【");
            strFileName = strFileName.Replace("]", "】");
            return strFileName;
        }

        /// <summary>
        /// 限制文件名长度
        /// </summary>
        /// <param name="strOutPath"></param>
        /// <param name="strFileName"></param>
        /// <param name="nDelDirection"></param>
        /// <param name="nMaxCharNum"></param>
        /// <returns></returns>
        public static string SubFilePathStr(string strOutPath, string strFileName, int nDelDirection = 1,
            int nMaxCharNum = 230)
        {
            string strPath = Path.Combine(strOutPath, strFileName);
            // The combined path is shortened only when it is longer than nMaxCharNum characters.
            if (strPath.Length > nMaxCharNum)
            {
                if (0 == nDelDirection)
                {
                    // Direction 0 keeps the first nMaxCharNum characters of the full path, which
                    // can cut off the end of the file name and its extension.
                    strPath = strPath.Substring(0, nMaxCharNum);
                }
                else
                {
                    // Other directions keep the tail of the file name and the folder intact. With
                    // strOutPath C:\out (6 characters) and the default 230, nLen is 223, so a
                    // 300-character name keeps its last 223 characters: 6 + 1 separator + 223 =
                    // 230. If the folder alone reaches the limit, nLen is negative and the path
                    // stays unshortened.
                    int nLen = nMaxCharNum - strOutPath.Length - 1;
                    if (nLen >= 0 && strFileName.Length > nLen)
                    {
                        strPath = Path.Combine(strOutPath, strFileName.Substring(strFileName.Length - nLen));
                    }
                }

            }
            return strPath;
        }

        /// <summary>
        /// 分解字符串
        /// </summary>
        /// <param name="strFilelist"></param>
        /// <param name="cSeparator"></param>
        /// <param name="strFilename"></param>
        /// <param name="nRoteteDegree"></param>
        public static void AnalyzeRotateInfoSplitStr(string strFilelist,
            char cSeparator, out string strFilename, out int nRoteteDegree)
        {
            // The defaults are an empty name and 0 degrees, and only the first two pieces are
            // used: "a.pdf,90" split on ',' gives "a.pdf" and 90. A non-numeric second piece
            // leaves 0, because TryParse writes 0 on failure.
            strFilename = string.Empty;
            nRoteteDegree = 0;
            if (string.IsNullOrEmpty(strFilelist))
            {
                return;
            }
            string[] list = strFilelist.Split(cSeparator);
            for (int n = 0; n < list.Length; n++)
            {
                switch (n)
                {
                    case 0:
                        strFilename = list[n];
                        break;
                    case 1:
                        Int32.TryParse(list[n], out nRoteteDegree);
                        break;
                    default:
                        break;
                }
            }
        }

        public static void textToPdf(String[] strList, String outPath)
        {
            using (Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document())
            {
                foreach (String strTxt in strList)
                {
                    // Each string becomes its own page holding one text fragment.
                    Aspose.Pdf.Page pdfPage = pdfDocument.Pages.Add();
                    Aspose.Pdf.Text.TextFragment fragment = new Aspose.Pdf.Text.TextFragment();
                    fragment.Text = strTxt;
                    pdfPage.Paragraphs.Add(fragment);
                }
                pdfDocument.Save(outPath);
                pdfDocument.Dispose();
            }
        }
        /// <summary>
        /// Each block becomes one left-aligned paragraph in its own section, preceded by title[i]
        /// as a centred bold 24-point heading and an empty paragraph when that title exists.
        /// </summary>
        public static void textToWord(String[] strList, String outPath, String[] title = null)
        {
            Aspose.Words.Document retDoc = new Aspose.Words.Document();
            Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(retDoc);
            int i = 0;
            foreach (String strTxt in strList)
            {
                if (i != 0)
                {
                    // Each block is written to Sections[i], so every block after the first starts a
                    // new section on a new page.
                    builder.InsertBreak(Aspose.Words.BreakType.SectionBreakNewPage);
                }
                // The title array may be shorter than the blocks or hold empty entries; those
                // blocks get no heading.
                if (null != title && title.Length >= i + 1 && !string.IsNullOrEmpty(title[i]))

                {
                    //标题
                    Aspose.Words.Paragraph pTitle = new Aspose.Words.Paragraph(retDoc);
                    pTitle.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;

                    Aspose.Words.Run rTitle = new Aspose.Words.Run(retDoc,
                       title[i]);

                    rTitle.Font.Size = 24;
                    rTitle.Font.Bold = true;
                    pTitle.AppendChild(rTitle);
                    retDoc.Sections[i].Body.AppendChild(pTitle);
                    //插入回车，分隔标题和正文
                    retDoc.Sections[i].Body.AppendChild(new Aspose.Words.Paragraph(retDoc));
                }
                Aspose.Words.Paragraph para = new Aspose.Words.Paragraph(retDoc);
                para.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Left;
                Aspose.Words.Run run = new Aspose.Words.Run(retDoc, strTxt);
                para.AppendChild(run);
                retDoc.Sections[i].Body.AppendChild(para);
                //刷新标题自动获得的空格
                if (retDoc.Sections[i].Body.FirstChild.NodeType == Aspose.Words.NodeType.Paragraph)
                {
                    // The section's first paragraph, left from the blank document or the section
                    // break, is removed once it has no child nodes, so the heading or text starts
                    // at the top of the page.
                    Aspose.Words.Node paraSec = retDoc.Sections[i].Body.FirstChild;
                    if (((Aspose.Words.Paragraph)paraSec).ChildNodes.Count == 0)
                    {

                        retDoc.Sections[i].Body.RemoveChild(retDoc.Sections[i].Body.FirstChild);
                    }
                }

                i++;
            }

            // The save format follows the extension of outPath.
            retDoc.Save(outPath);
        }
        public static void textToPPT(String[] strList, String outPath, String ext)
        {


            // A new Presentation already holds one slide, so block 0 fills slide 0 and each later
            // block adds an empty slide with the same layout, which becomes Slides[i].
            Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation();
            int i = 0;
            foreach (String strTxt in strList)
            {

                if (i == 0)
                {
                    // Text sits in a 700 by 500 rectangle at the top-left corner with transparent
                    // fill and outline, so only the text shows.
                    Aspose.Slides.IAutoShape shape = presentation.Slides[0].Shapes.AddAutoShape(Aspose.Slides.ShapeType.Rectangle, 0, 0, 700, 500);
                    shape.ShapeStyle.FillColor.Color = Color.Transparent;
                    shape.ShapeStyle.LineColor.Color = Color.Transparent;
                    shape.AddTextFrame(strTxt);


                }
                else
                {
                    presentation.Slides.AddEmptySlide(presentation.Slides[0].LayoutSlide);

                    Aspose.Slides.IAutoShape shape = presentation.Slides[i].Shapes.AddAutoShape(Aspose.Slides.ShapeType.Rectangle, 0, 0, 700, 500);
                    shape.ShapeStyle.FillColor.Color = Color.Transparent;
                    shape.ShapeStyle.LineColor.Color = Color.Transparent;
                    shape.AddTextFrame(strTxt);

                }
                i++;

            }
            // Any ext other than "ppt" is saved as PPTX.
            presentation.Save(outPath, ext == "ppt" ? Aspose.Slides.Export.SaveFormat.Ppt : Aspose.Slides.Export.SaveFormat.Pptx);
            presentation.Dispose();
        }
        public static void textToTxt(String[] strList, String outPath)
        {
            String retTxt = "";
            int i = 0;
            foreach (String strTxt in strList)
            {
                if (i > 0)
                {
                    // Blocks are joined by a blank line, two CRLFs; a single block is written as
                    // it is.
                    retTxt += "\r\n\r\n" + strTxt;
                }
                else
                {
                    retTxt += strTxt;
                }
                i++;
            }
            File.WriteAllText(outPath, retTxt);
        }
        public static void textToXlsx(String[] strList, String outPath)
        {
            Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook();

            Aspose.Cells.Worksheet worksheet = workbook.Worksheets[0];

            int i = 0;
            foreach (String _strTxt in strList)
            {
                // Each block is split on CRLF and every line goes to column A on the next row, so
                // blocks follow one another with no gap row; lines separated by LF alone stay in
                // one cell.
                String[] strTxts = _strTxt.Split(new String[] { "\r\n" }, StringSplitOptions.None);
                foreach (String strTxt in strTxts)
                {
                    worksheet.Cells[i, 0].Value = strTxt;
                    i++;
                }
            }
            workbook.Save(outPath);
            workbook.Dispose();
        }

        public static int TextToFile(String txtContent, String outPath, string title = "")
        {
            try
            {
                string ext = Path.GetExtension(outPath);
                if (String.IsNullOrEmpty(txtContent))
                {
                    txtContent = "";
                }
                if (!String.IsNullOrEmpty(ext))
                {
                    // The dot is dropped and the rest lowercased, so OUT.DOCX maps to "docx".
                    ext = ext.Substring(1).ToLower();
                }
                // Blocks and titles are both split on the "/#/" marker; "A/#/B" with title "T1"
                // writes two blocks, and in Word output the first is headed T1.
                String[] strList = txtContent.Split(new String[] { "/#/" }, StringSplitOptions.None);
                // A null title throws NullReferenceException here, which is a SystemException and
                // so makes the method return -1.
                String[] strTitle = title.Split(new String[] { "/#/" }, StringSplitOptions.None);
                switch (ext)
                {
                    case "pdf":
                        textToPdf(strList, outPath);
                        break;
                    case "docx":
                    case "doc":
                        textToWord(strList, outPath, strTitle);
                        break;
                    case "ppt":
                    case "pptx":
                        textToPPT(strList, outPath, ext);
                        break;
                    case "txt":
                        textToTxt(strList, outPath);
                        break;
                    case "xlsx":
                        textToXlsx(strList, outPath);
                        break;
                    // Other extensions, "xls" among them, write nothing but still return 0.
                    default:
                        break;
                }
                return 0;
            }
            catch (SystemException)
            {
                // Only SystemException is turned into -1; exceptions not derived from it propagate
                // to the caller.
                return -1;
            }

        }

        /// <summary>
        /// 分解字符串
        /// </summary>
        /// <param name="strFilelist"></param>
        /// <param name="cSeparator"></param>
        /// <param name="strPageSize"></param>
        /// <param name="strPageOrientation"></param>
        /// <param name="strPageEdge"></param>
        public static void AnalyzePageInfoSplitStr(string strFilelist,
            char cSeparator, out string strPageSize, out string strPageOrientation, out string strPageEdge)
        {
            strPageSize = string.Empty;
            strPageOrientation = string.Empty;
            strPageEdge = string.Empty;
            if (string.IsNullOrEmpty(strFilelist))
            {
                return;
            }
            string[] list = strFilelist.Split(cSeparator);
            // Pieces 0, 1 and 2 go to size, orientation and edge; missing pieces stay empty and
            // any further pieces are ignored.
            for (int n = 0; n < list.Length; n++)
            {
                switch (n)
                {
                    case 0:
                        strPageSize = list[n];
                        break;
                    case 1:
                        strPageOrientation = list[n];
                        break;
                    case 2:
                        strPageEdge = list[n];
                        break;
                    default:
                        break;
                }
            }
        }



        #region 复制文件夹

        /// <summary>
        /// 复制文件夹到文件夹下
        /// </summary>
        /// <param name="sourceDir">需要复制的文件夹路径</param>
        /// <param name="destDir">复制到路径</param>
        public static void CopyDireToDire(string sourceDir, string destDir)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDir);

            List<FileInfo> fileList = new List<FileInfo>();
            // All files and folders are listed up front, and every folder is created before any
            // copy so each target folder exists; files are then copied with overwrite.
            GetFileList(dir, fileList);

            List<DirectoryInfo> dirList = new List<DirectoryInfo>();
            GetDirList(dir, dirList);
            //先创建文件夹
            foreach (DirectoryInfo d in dirList)
            {
                // Every occurrence of sourceDir in the full name is replaced, case-sensitively, so
                // sourceDir must match the text DirectoryInfo reports for it.
                string dName = d.FullName.Replace(sourceDir, destDir);
                if (!Directory.Exists(dName))//判断子目录是否存在
                {
                    Directory.CreateDirectory(dName);//建立子目录
                }
            }
            foreach (FileInfo f in fileList)
            {
                string sourceFilePath = f.FullName;
                string destFilePath = sourceFilePath.Replace(sourceDir, destDir);
                File.Copy(sourceFilePath, destFilePath, true);
            }
        }

        /// <summary>
        /// 递归取得文件列表
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="fileList"></param>
        private static void GetFileList(DirectoryInfo dir, List<FileInfo> fileList)
        {
            // Files of this folder come first, then those of each subfolder, depth-first.
            fileList.AddRange(dir.GetFiles());
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                GetFileList(subDir, fileList);
            }
        }
        /// <summary>
        /// 递归取得子文件夹列表
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dirList"></param>
        private static void GetDirList(DirectoryInfo dir, List<DirectoryInfo> dirList)
        {
            dirList.AddRange(dir.GetDirectories());
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                GetDirList(subDir, dirList);
            }
        }
        #endregion


        /// <summary>
        /// 图形旋转操作
        /// </summary>
        /// <param name="btSource"></param>
        /// <param name="iFlip"></param>
        /// <param name="btDes"></param>
        public static void BitmapFlip(Bitmap btSource, int iFlip, out Bitmap btDes)
        {
            // The source is cloned, so btSource keeps its orientation, and the caller owns and
            // must dispose btDes.
            btDes = (Bitmap)btSource.Clone();

            RotateFlipType type = RotateFlipType.RotateNoneFlipNone;
            // Values outside the three rotation members leave the clone unrotated.
            switch ((EnumImgRotate)iFlip)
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
            }
            btDes.RotateFlip(type);
        }
        #region 释放内存功能
        /// <summary>
        /// 释放内存
        /// </summary>
        /// <param name="objClass">当前对象</param>
        public static void memoryDispose(object objClass)
        {
            //清理系统垃圾
            GC.Collect();
            //从内存中删除已经使用完的类
            GC.SuppressFinalize(objClass);
            //执行平台检测
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                //收缩进程工作集
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
        #endregion



    }
}
