/*
 * Builds a new PDF from every page of the input followed by every page of each attachment file, in
 * list order, and returns the new file's path. The input's metadata is copied first, and the
 * output goes to a temp file named after the input. The input file is deleted only after all
 * documents and streams are closed. Conformance errors and all other errors are rethrown as
 * ProcessingException with separate error codes.
 */
using System;
using System.IO;
using NLog;
using taldario.PDFCreator.Conversion.Jobs;
using taldario.PDFCreator.Conversion.Settings;
using PdfTools.FourHeights.PdfToolbox.Pdf;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public class PdfToolsAttachmentAdder
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public string AddAttachment(string pdfFile, ConversionProfile conversionProfile)
    {
        try
        {
            _logger.Debug("Start adding attachment.");
            return DoAddAttachment(pdfFile, conversionProfile);
        }
        catch (Exception ex)
        {
            var msg = ex.GetType() + " while adding attachment.";
            if (ex is PdfTools.FourHeights.PdfToolbox.ConformanceException)
            {
                // For conformance errors the inner exception becomes the cause, not the
                // conformance exception itself.
                throw new ProcessingException(msg, ErrorCode.PdfEngine_AddAttachment_ConformanceError, ex.InnerException);
            }
            throw new ProcessingException(msg, ErrorCode.PdfEngine_AddAttachment_ConversionError, ex);
        }
    }

    private string DoAddAttachment(string pdfFile, ConversionProfile profile)
    {
        var tempFile = PdfToolsProcessingHelper.CreateTempPdfFile(pdfFile, "_attachment.pdf");

        // The usings dispose in reverse order, so newDoc is finished before its output stream
        // closes, and the input stays open until every page has been copied.
        using (var fileStream = new FileStream(pdfFile, FileMode.Open, FileAccess.Read))
        using (var doc = Document.Open(fileStream, ""))
        using (var outFileStream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
        using (var newDoc = Document.Create(outFileStream))
        {
            PdfToolsProcessingHelper.CopyMetadata(newDoc, doc.Metadata);
            var copyOptions = new PageCopyOptions();

            //Add all current document pages to newDoc
            for (var i = 0; i < doc.Pages.Count; ++i)
            {
                var page = doc.Pages[i];
                var newPage = Page.Copy(newDoc, page, copyOptions);
                newDoc.Pages.Add(newPage);
            }

            //Now add the attachment page(s)
            foreach (var file in profile.AttachmentPage.Files)
            {
                // An empty Files list gives a plain copy of the input; a missing attachment file
                // throws and is reported as a conversion error.
                using (var attachmentFileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                using (var attachmentDoc = Document.Open(attachmentFileStream))
                {
                    for (var i = 0; i < attachmentDoc.Pages.Count; ++i)
                    {
                        var page = attachmentDoc.Pages[i];
                        var newPage = Page.Copy(newDoc, page, copyOptions);
                        newDoc.Pages.Add(newPage);
                    }
                }
            }
        }

        // This runs only after every using block has closed, so the input is no longer open; from
        // here on callers must use the returned path.
        File.Delete(pdfFile);

        return tempFile;
    }
}
