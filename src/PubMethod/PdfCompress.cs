/*
 * Shrinks an Aspose PDF document in memory and saves it when an output path is given.
 * PdfCompressByAspose is the entry point. For the condense type it first flattens form fields, and
 * also annotations when images are handled here. CompressPdfImage then re-encodes images as GDI+
 * JPEG through CompressXImage and CompressImg, and two OptimizeResources passes follow, the second
 * with settings from GetOptimizeOptions. The bImgCompressByAspose flag steers both halves: when
 * false, page and XForm images are re-encoded here and Aspose's image settings go to a detached
 * object. When true, only stamp annotation images are re-encoded here and Aspose compresses the
 * rest. Each failure on a single field, annotation, image or page is swallowed, so one bad item
 * does not abort the run.
 */
using System;
using System.Text;
using Common.Define;
namespace PubMethod
{
    using Aspose.Pdf.Forms;
    using System.Drawing.Imaging;


    /// <summary>
    /// PDF压缩
    /// </summary>
    public class PdfCompress
    {
        /// <summary>
        /// 采用Aspose进行压缩
        /// </summary>
        /// <param name="pdfDoc"></param>
        /// <param name="enumCompressType"></param>
        public static void PdfCompressByAspose(Aspose.Pdf.Document pdfDoc,
            CompressType enumCompressType, int nQuality, int nResolution, bool bImgCompressByAspose = true, string strFileOutPath = "")
        {
            // A null document returns at once, so nothing is optimized or saved.
            if (null == pdfDoc)
            {
                return;
            }
            // 根据不同的类型做不同的处理
            switch (enumCompressType)
            {
                case CompressType.COMPRESS_TYPE_CONDENSE://最小文件类型
                    // Flattening turns each form field into fixed page content.
                    FlatForm(pdfDoc);
                    // Annotations are flattened only when images are handled here; passing false
                    // keeps them as page content rather than deleting them.
                    if (!bImgCompressByAspose)
                    {
                        FlatAnnotation(pdfDoc, false);//电子签章
                    }
                    break;
                // The clarity and normal types need no preparation here; how they differ from
                // condense is decided in GetOptimizeOptions.
                case CompressType.COMPRESS_TYPE_CLARITY://高精度文件类型
                    break;
                case CompressType.COMPRESS_TYPE_NORMAL://均衡文件类型
                    break;
            }
            //图片压缩处理 ，Aspose不支持电子签章压缩，需要加上特殊处理
            CompressPdfImage(pdfDoc, nQuality, nResolution, bImgCompressByAspose);
            
            //先执行一次优化操作
            pdfDoc.OptimizeResources();
            // The second pass applies the quality, resolution and font settings chosen for the
            // compression type.
            var options = GetOptimizeOptions(enumCompressType, nQuality, nResolution, bImgCompressByAspose);
            pdfDoc.OptimizeResources(options);

            // With an empty path the changed document stays in memory and the caller must save it.
            if (!string.IsNullOrEmpty(strFileOutPath))
            {
                pdfDoc.Save(strFileOutPath);
            }
        }

        /// <summary>
        /// Flat表单
        /// </summary>
        /// <param name="pdfDoc"></param>
        private static void FlatForm(Aspose.Pdf.Document pdfDoc)
        {
            var form = pdfDoc.Form;
            // A document without a form, or a form without fields, is left untouched.
            if (null == form || null==form.Fields)
            {
                return;
            }
            foreach (Aspose.Pdf.Forms.Field item in form.Fields)
            {
                // Each field is flattened in its own try, so one failing field does not stop the
                // rest.
                try
                {
                    item.Flatten();
                }
                catch { }
            }
        }



        /// <summary>
        /// 扁平化批注
        /// </summary>
        /// <param name="pdfDoc"></param>
        /// <param name="delcontent"></param>
        private static void FlatAnnotation(Aspose.Pdf.Document pdfDoc, bool delcontent)
        {
            foreach (Aspose.Pdf.Page oPage in pdfDoc.Pages)
            {
                if (null == oPage)
                {
                    continue;
                }
                // With delcontent true the page's annotations are deleted outright instead of
                // being flattened into the content.
                if (delcontent)
                {
                    oPage.Annotations.Clear(); //删除批注  
                    continue;
                }
                foreach (Aspose.Pdf.Annotations.Annotation oAnnotation in oPage.Annotations)
                {
                    if (null == oAnnotation)
                    {
                        continue;
                    }
                    // A failing annotation is skipped silently, the same way FlatForm treats
                    // fields.
                    try
                    {
                        //扁平化批注              
                        oAnnotation.Flatten();
                    }
                    catch { }

                }
            }
        }

        #region 转释放内存

        /// <summary>
        /// 获取图片编码信息
        /// </summary>
        /// <param name="strPicType"></param>
        /// <returns></returns>
        private static ImageCodecInfo GetEncoderInfo(string strPicType)
        {
            //声明一个ImageCodecInfo类型，用来获取系统
            //GDI+所支持的图片编码格式   
            ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
            //获取哦一个ImageCodecInfo类型的数组,用来获取
            //系统所支持的编码格式   
            for (int x = 0; x < arrayICI.Length; x++)
            {
                //计算arrayICI的长度，并循环
                if (arrayICI[x].MimeType == strPicType)
                {
                    //判断系统所支持的编码格式的各种类型，如果==jpeg,那么
                    //encoder就等于所系统所支持的编码格式
                    return arrayICI[x];
                }
            }
            //返回空值
            return null;
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="bitmap">原始图片</param>
        /// <param name="nQuality">压缩品质</param>
        private static System.IO.MemoryStream CompressImg(System.Drawing.Bitmap bitmap, int nQuality)
        {
            var ms = new System.IO.MemoryStream();
            // GetEncoderInfo matches the MIME type exactly and returns null when GDI+ has no JPEG
            // encoder, in which case the stream comes back empty.
            ImageCodecInfo enccoder = GetEncoderInfo("image/jpeg");
            if (enccoder != null)
            {
                EncoderParameters encps = new EncoderParameters(1);
                // Quality is passed as a long; for the GDI+ JPEG encoder it is the 0 to 100 scale,
                // where lower values give smaller, coarser images.
                encps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)nQuality);
                bitmap.Save(ms, enccoder, encps);
            }
            return ms;
        }

        /// <summary>
        /// 图片压缩
        /// </summary>
        /// <param name="images"></param>
        /// <param name="nQuality"></param>
        /// <param name="nResolution"></param>
        private static void CompressXImage(Aspose.Pdf.XImageCollection images, int nQuality, int nResolution)
        {
            // XImageCollection.Replace takes a 1-based index, so the counter starts at 1 and
            // advances once per enumerated image, even when re-encoding fails, to stay aligned
            // with the collection.
            int nPos = 1;
            foreach (Aspose.Pdf.XImage image in images)
            {
                try
                {
                    //获取大小等信息
                    System.IO.MemoryStream imageStream = new System.IO.MemoryStream();
                    //设置加载尺寸和压缩参数
                    image.Save(imageStream
                        , System.Drawing.Imaging.ImageFormat.Jpeg
                        , nResolution
                        );

                    //加载
                    imageStream.Position = 0;
                    // The image was exported as JPEG at nResolution and the stream rewound, so the
                    // bitmap reads it from the start; CompressImg then re-encodes it at the
                    // requested quality.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(imageStream);
                    //进行压缩
                    imageStream = CompressImg(bitmap, nQuality);
                    //释放
                    bitmap.Dispose();

                    //替换图片（只是替换了图片）
                    images.Replace(nPos, imageStream, nQuality);
                    imageStream.Close();

                }
                catch { }
                nPos++;
            }
        }


        /// <summary>
        /// Pdf图片压缩
        /// </summary>
        /// <param name="pdfDoc"></param>
        /// <param name="nQuality"></param>
        /// <param name="nResolution"></param>
        private static void CompressPdfImage(Aspose.Pdf.Document pdfDoc, int nQuality, int nResolution
            , bool bImgCompressByAspose)
        {
            if (null == pdfDoc)
            {
                return;
            }
            // Each page gets its own try, so an error on one page leaves the remaining pages to be
            // processed.
            foreach (Aspose.Pdf.Page oPage in pdfDoc.Pages)
            {
                if (null == oPage)
                {
                    continue;
                }
                try
                {
                    //不使用Aspose压缩图片时自行压缩
                    if (!bImgCompressByAspose)
                    {
                        // The page's own images are processed first, then the images inside each
                        // XForm on the page; an XForm without resources is skipped.
                        CompressXImage(oPage.Resources.Images, nQuality, nResolution);
                        //压缩资源
                        foreach (Aspose.Pdf.XForm xform in oPage.Resources.Forms)
                        {
                            if (null == xform.Resources) continue;
                            CompressXImage(xform.Resources.Images, nQuality, nResolution);
                        }
                    }
                    //压缩批注
                    foreach (Aspose.Pdf.Annotations.Annotation oAnnotation in oPage.Annotations)
                    {
                        // Stamp images are re-encoded whatever bImgCompressByAspose says;
                        // annotations of other types, and stamps without an image, are passed
                        // over.
                        Aspose.Pdf.Annotations.StampAnnotation oStampAnnotation = oAnnotation as Aspose.Pdf.Annotations.StampAnnotation;
                        try
                        {
                            if (null == oStampAnnotation || null == oStampAnnotation.Image)
                            {
                                continue;

                            }
                            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(oStampAnnotation.Image);
                            // SetResolution only changes the DPI stored with the bitmap, not its
                            // pixel size, so the JPEG keeps the stamp's dimensions.
                            bitmap.SetResolution(nResolution, nResolution);
                            //转换为jpg并压缩图片
                            System.IO.MemoryStream jpegStream = CompressImg(bitmap, nQuality);
                            bitmap.Dispose();
                            //替换图片
                            oStampAnnotation.Image = jpegStream;
                            jpegStream.Close();
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 获取优化参数
        /// </summary>
        /// <param name="enumCompressType"></param>
        /// <returns></returns>
        private static Aspose.Pdf.Optimization.OptimizationOptions GetOptimizeOptions(CompressType enumCompressType
            , int nQuality, int nResolution, bool handleimage=true)
        {
            Aspose.Pdf.Optimization.OptimizationOptions options = new Aspose.Pdf.Optimization.OptimizationOptions();
            // With handleimage true the settings below land on the object Aspose will use; with
            // false they go to a fresh object that is never attached, so options keeps its own
            // untouched image settings and images are left to CompressPdfImage.
            Aspose.Pdf.Optimization.ImageCompressionOptions imgoption = handleimage? options.ImageCompressionOptions : new Aspose.Pdf.Optimization.ImageCompressionOptions();

            imgoption.Version = Aspose.Pdf.Optimization.ImageCompressionVersion.Standard;

            // The three branches set the same values except UnembedFonts, which is true only for
            // the condense type; quality and maximum resolution always come straight from the
            // caller.
            switch (enumCompressType)
            {
                case CompressType.COMPRESS_TYPE_CLARITY: //高精度文件类型
                    options.LinkDuplcateStreams = true;  //链接重复流是否压缩比高，该项设置为true
                    options.RemoveUnusedObjects = true;  //删除未使用的对象
                    options.RemoveUnusedStreams = true;   //删除未使用的流
                    options.AllowReusePageContent = true; //可复用页面内容
                    options.UnembedFonts = false;//不支持解除内嵌字体
                    imgoption.CompressImages = true;   //压缩图象
                    imgoption.ImageQuality = nQuality;//图象质量
                    imgoption.ResizeImages = true; //重设图片大小
                    imgoption.MaxResolution = nResolution; //设置最大分辨率
                    break;
                case CompressType.COMPRESS_TYPE_CONDENSE: //最小文件类型
                    options.LinkDuplcateStreams = true;
                    options.RemoveUnusedObjects = true;
                    options.RemoveUnusedStreams = true;
                    options.AllowReusePageContent = true;
                    options.UnembedFonts = true;
                    imgoption.CompressImages = true;
                    imgoption.ImageQuality = nQuality;
                    imgoption.ResizeImages = true;
                    imgoption.MaxResolution = nResolution;
                    break;
                case CompressType.COMPRESS_TYPE_NORMAL://均衡文件类型
                // Any unlisted type falls back to the balanced settings.
                default:
                    options.LinkDuplcateStreams = true;
                    options.RemoveUnusedObjects = true;
                    options.RemoveUnusedStreams = true;
                    options.AllowReusePageContent = true;
                    options.UnembedFonts = false;
                    imgoption.CompressImages = true;
                    imgoption.ImageQuality = nQuality;
                    imgoption.ResizeImages = true;
                    imgoption.MaxResolution = nResolution;
                    break;
            }
            return options;
        }

        #endregion
    }
}
