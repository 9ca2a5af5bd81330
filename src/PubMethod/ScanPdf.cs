/*
 * Rasterizes a PDF into an image-only copy: each source page is rendered to a JPEG at 150 DPI and
 * quality 100, then stamped as a full-page background image on a new margin-less page of the same
 * size. A page whose rendering or stamping throws is copied over unchanged instead, so the result
 * keeps the source's page count and order. A null or page-less input yields null rather than an
 * empty document.
 */
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using System.Collections.Generic;
using Common.Define;

namespace PubMethod
{
    public class ScanPdf
    {
        public static Document ToScanPdf(Document pdfFile)
        {
            if (pdfFile == null)
            {
                return null;
            }

            int docPageCount = pdfFile.Pages.Count;
            if (docPageCount == 0)
            {
                return null;
            }

            Document pdfScanDoc = new Document();
            JpegDevice jpegDevice = new JpegDevice(new Resolution((int)IMAGEDPI.IMAGE_DPI_150), 100);

            // Aspose page collections are 1-based, so the loop runs from 1 through Count
            // inclusive.
            for (int i = 1; i <= docPageCount; i++)
            {
                System.IO.MemoryStream pageStream = null;
                Page srcPage = pdfFile.Pages[i];
                Page destPage = null;

                try
                {
                    pageStream = new System.IO.MemoryStream();

                    jpegDevice.Process(srcPage, pageStream);

                    ImageStamp imageStamp = new ImageStamp(pageStream);
                    imageStamp.Background = true;
                    imageStamp.XIndent = 0;
                    imageStamp.YIndent = 0;
                    imageStamp.Opacity = 1;
                    imageStamp.Width = srcPage.Rect.Width;
                    imageStamp.Height = srcPage.Rect.Height;

                    destPage = pdfScanDoc.Pages.Add();
                    destPage.PageInfo.Margin.Bottom = 0;
                    destPage.PageInfo.Margin.Top = 0;
                    destPage.PageInfo.Margin.Left = 0;
                    destPage.PageInfo.Margin.Right = 0;
                    // Margins are zeroed first so that a stamp at indent 0,0, sized to the source
                    // page rectangle, covers the whole new page.
                    destPage.SetPageSize(imageStamp.Width, imageStamp.Height);

                    destPage.AddStamp(imageStamp);
                }
                catch
                {
                    //抛异常时，移除未完成的页面，添加原始pdf文件页面
                    if (destPage != null)
                    {
                        // The half-built page is dropped before the fallback is added, so a failed
                        // page appears only once and in its original position.
                        pdfScanDoc.Pages.Remove(destPage);
                    }
                    pdfScanDoc.Pages.Add(srcPage);
                }
                finally
                {
                    if (pageStream != null)
                    {
                        pageStream.Close();
                        pageStream.Dispose();
                    }
                }
            }

            return pdfScanDoc;
        }
    }
}
