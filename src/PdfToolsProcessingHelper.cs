/*
 * Helpers for PDF writing: one copies the author, creation date, creator, keywords, subject and
 * title into a new document, and one builds a sibling output path.
 */
using PdfTools.FourHeights.PdfToolbox.Pdf;
using System.IO;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public class PdfToolsProcessingHelper
{
    public static void CopyMetadata(Document document, Metadata metadata)
    {
        document.Metadata.Author = metadata.Author;
        document.Metadata.CreationDate = metadata.CreationDate;
        document.Metadata.Creator = metadata.Creator;
        document.Metadata.Keywords = metadata.Keywords;
        document.Metadata.Subject = metadata.Subject;
        document.Metadata.Title = metadata.Title;
    }

    /// <summary>
    /// Example: "C:\out\a.pdf" with "_pagenumbers.pdf" gives "C:\out\a_pagenumbers.pdf"; the
    /// original extension is dropped.
    /// </summary>
    public static string CreateTempPdfFile(string pdfFile, string filenameAddition)
    {
        var dirname = Path.GetDirectoryName(pdfFile);
        var filename = Path.GetFileNameWithoutExtension(pdfFile);
        return Path.Combine(dirname!, filename + filenameAddition);
    }
}
