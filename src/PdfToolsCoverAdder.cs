/*
 * Builds a new PDF from every page of each cover file, in list order, followed by every page of
 * the input, and returns the new file's path. Metadata comes from the input document, not from the
 * covers. The result goes to a temp file named after the input, and the input is deleted once all
 * streams are closed. Library conformance errors and other errors become ProcessingException with
 * cover-specific error codes.
 */
using System;
using System.IO;
using NLog;
using taldario.PDFCreator.Conversion.Jobs;
using taldario.PDFCreator.Conversion.Settings;
using PdfTools.FourHeights.PdfToolbox.Pdf;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public class PdfToolsCoverAdder
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public string AddCover(string pdfFile, ConversionProfile conversionProfile)
    {
        try
        {
            _logger.Debug("Start adding cover.");
            return DoAddCover(pdfFile, conversionProfile);
        }
        catch (Exception ex)
        {
            var msg = ex.GetType() + " while adding cover.";
            if (ex is PdfTools.FourHeights.PdfToolbox.ConformanceException)
            {
                // The conformance exception is replaced by its inner exception as the cause.
                throw new ProcessingException(msg, ErrorCode.PdfEngine_AddCover_ConformanceError, ex.InnerException);
            }
            throw new ProcessingException(msg, ErrorCode.PdfEngine_AddCover_ConversionError, ex);
        }
    }

    private string DoAddCover(string pdfFile, ConversionProfile profile)
    {
        var tempFile = PdfToolsProcessingHelper.CreateTempPdfFile(pdfFile, "_cover.pdf");

        // The input is opened before the covers are read, and the nested usings close newDoc
        // before its output stream.
        using (var fileStream = new FileStream(pdfFile, FileMode.Open, FileAccess.Read))
        using (var doc = Document.Open(fileStream, ""))
        using (var outFileStream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
        using (var newDoc = Document.Create(outFileStream))
        {
            PdfToolsProcessingHelper.CopyMetadata(newDoc, doc.Metadata);
            var copyOptions = new PageCopyOptions();

            //Now add the cover page(s)
            foreach (var file in profile.CoverPage.Files)
            {
                // Cover pages are added first, so with an empty Files list the output is just a
                // copy of the input; a missing cover file is reported as a conversion error.
                using (var coverFileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                using (var coverDoc = Document.Open(coverFileStream))
                {
                    for (var i = 0; i < coverDoc.Pages.Count; ++i)
                    {
                        var page = coverDoc.Pages[i];
                        var newPage = Page.Copy(newDoc, page, copyOptions);
                        newDoc.Pages.Add(newPage);
                    }
                }
            }

            //Add all current document pages to newDoc
            for (var i = 0; i < doc.Pages.Count; ++i)
            {
                var page = doc.Pages[i];
                var newPage = Page.Copy(newDoc, page, copyOptions);
                newDoc.Pages.Add(newPage);
            }
        }

        // The input is deleted only after all documents are closed; from here on callers must use
        // the returned temp path.
        File.Delete(pdfFile);

        return tempFile;
    }
}
