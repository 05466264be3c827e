/*
 * Copies every page of a PDF into a new document and draws a page-number label on each page from
 * the profile's start page onward. AddPageNumbers resolves the font file and hands off to
 * DoAddPageNumbers. That method sets up the output document, the font and one fill paint, then
 * walks the pages while keeping a running number. For each numbered page it formats the label,
 * picks the corner, computes the anchor point and alignment shift, and draws the text through
 * AddPageNumberToPage.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using NLog;
using taldario.PDFCreator.Conversion.Jobs;
using taldario.PDFCreator.Conversion.Processing.PdfProcessingInterface;
using taldario.PDFCreator.Conversion.Settings;
using taldario.PDFCreator.Conversion.Settings.Enums;
using taldario.PDFCreator.Utilities;
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;
using PdfTools.FourHeights.PdfToolbox.Pdf;
using PdfTools.FourHeights.PdfToolbox.Pdf.Content;
using SystemInterface.IO;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public class PdfToolsPageNumbersAdder
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly FontPathHelper _fontPathHelper;
    /// <summary>
    /// Static, so all instances share it; DoAddPageNumbers must assign it before
    /// AddPageNumberToPage reads it as the text fill.
    /// </summary>
    private static Paint? _paint;
    private readonly PageNumbersHelper _pageNumbersHelper;

    public PdfToolsPageNumbersAdder(IFile file)
    {
        _pageNumbersHelper = new PageNumbersHelper();
        _fontPathHelper = new FontPathHelper(file);
    }

    /// <summary>
    /// Returns the path of the new numbered PDF; the file at pdfFile is deleted on success.
    /// </summary>
    public string AddPageNumbers(string pdfFile, ConversionProfile conversionProfile)
    {
        try
        {
            _logger.Debug("Start adding stamp.");
            if (!_fontPathHelper.TryGetFontPath(conversionProfile.PageNumbers.FontFile, out var fontPath))
                throw new ProcessingException("Error during font path detection.", ErrorCode.WrongFont_ErrorDuringFontPathDetection);

            return DoAddPageNumbers(pdfFile, conversionProfile, fontPath);
        }
        catch (Exception ex)
        {
            // Every exception raised in the try block reaches the caller as a ProcessingException
            // with ErrorCode.Unknown, with the cause kept as the inner exception.
            throw new ProcessingException(ex.GetType() + " while adding stamp.", ErrorCode.Unknown, ex);
        }
    }

    private string DoAddPageNumbers(string pdfFile, ConversionProfile profile, string fontPath)
    {
        // The temporary output sits beside the input, named after it with "_pagenumbers.pdf"
        // appended.
        var tempOutputFile = PdfToolsProcessingHelper.CreateTempPdfFile(pdfFile, "_pagenumbers.pdf");

        using (var inputStream = new FileStream(pdfFile, FileMode.Open, FileAccess.Read))
        using (var inputDoc = Document.Open(inputStream, ""))
        using (var outputStream = new FileStream(tempOutputFile, FileMode.Create, FileAccess.ReadWrite))
        using (var outputDoc = Document.Create(outputStream, inputDoc.Conformance, null))
        {
            using (var fontStream = new FileStream(fontPath, FileMode.Open, FileAccess.Read))
            {
                _logger.Debug("Start adding watermark.");

                var pageNumbers = profile.PageNumbers;
                var beginOn = pageNumbers.BeginOn;
                var beginWith = pageNumbers.BeginWith;
                var format = pageNumbers.Format;
                var fontColor = pageNumbers.FontColor;
                var fontSize = pageNumbers.FontSize;
                var horizontalOffset = pageNumbers.HorizontalOffset;
                var verticalOffset = pageNumbers.VerticalOffset;
                var useRomanNumerals = pageNumbers.UseRomanNumerals;
                var pageNumberPosition = pageNumbers.Position;
                var alternate = pageNumbers.AlternateCorner;

                var font = PdfTools.FourHeights.PdfToolbox.Pdf.Content.Font.Create(outputDoc, fontStream, true);
                // The output intent is carried over only when the input declares one.
                if (inputDoc.OutputIntent is not null) outputDoc.OutputIntent = IccBasedColorSpace.Copy(outputDoc, inputDoc.OutputIntent);
                PdfToolsProcessingHelper.CopyMetadata(outputDoc, inputDoc.Metadata);

                // The colour is fixed once per document, so every label on every page uses the
                // same paint.
                var (processColorSpaceType, processColors) = GetDeviceColorSpaceType(profile.OutputFormat, fontColor);
                var processColorSpace = ColorSpace.CreateProcessColorSpace(outputDoc, processColorSpaceType);
                _paint = Paint.Create(outputDoc, processColorSpace, processColors, new Transparency(1.0));

                // i is the number printed next and advances only on numbered pages; counter is the
                // 1-based physical page index and advances on every page.
                var i = beginWith;
                int counter = 0;
                var copyOptions = new PageCopyOptions();

                foreach (var docPage in inputDoc.Pages)
                {
                    counter++;
                    var outPage = Page.Copy(outputDoc, docPage, copyOptions);

                    // Pages before BeginOn are copied unchanged and do not consume a number.
                    // Example: BeginOn 3, BeginWith 1 leaves pages 1 and 2 bare, and pages 3 and 4
                    // get 1 and 2.
                    if (counter < beginOn)
                    {
                        outputDoc.Pages.Add(outPage);
                        continue;
                    }

                    // The total passed is the input's full page count, including unnumbered pages.
                    var stampString = _pageNumbersHelper.FormatPageNumber(format, i, inputDoc.Pages.Count, useRomanNumerals);
                    var usedAlignment = pageNumberPosition;
                    if (alternate)
                    {
                        // Even physical pages, counted from the first page including skipped ones,
                        // get the swapped corner; odd pages keep the configured one.
                        if (counter % 2 == 0)
                            usedAlignment = _pageNumbersHelper.Alternate(usedAlignment);
                    }

                    var (posX, posY) = _pageNumbersHelper.CalculateUserOffset(horizontalOffset, verticalOffset, (float)outPage.Size.Height, (float)outPage.Size.Width, usedAlignment);
                    var (horizontalAlignment, verticalAlignment) = GetAlignment(usedAlignment);

                    AddPageNumberToPage(outputDoc, outPage, stampString, font, fontSize, posX, posY, horizontalAlignment, verticalAlignment);

                    i++;

                    outputDoc.Pages.Add(outPage);
                }
            }
        }

        // Runs only after the using blocks have closed both documents and streams, so the input
        // file is no longer open when it is deleted.
        File.Delete(pdfFile);
        return tempOutputFile;
    }

    /// <summary>
    /// Returns (horizontal, vertical) multipliers. AddPageNumberToPage applies them to the text
    /// width and ascent to decide which edge of the label sits on the anchor point.
    /// </summary>
    private Tuple<double, double> GetAlignment(PageNumberPosition currentAlignment)
    {
        // Top positions give 1 so the label is shifted down by its ascent and its top meets the
        // anchor; bottom positions give 0 so the baseline sits on the anchor.
        var verticalOffsetMultiplicator = currentAlignment switch
        {
            PageNumberPosition.BottomCenter or PageNumberPosition.BottomLeft or PageNumberPosition.BottomRight => 0,
            PageNumberPosition.TopCenter or PageNumberPosition.TopLeft or PageNumberPosition.TopRight => 1,
            _ => throw new ArgumentOutOfRangeException(nameof(currentAlignment), currentAlignment, null)
        };

        // Left keeps the text starting at the anchor, right shifts it by its whole width so it
        // ends there, and centre shifts half. Example: a 20-point-wide label centred moves 10
        // points left.
        var horizontalOffsetMultiplicator = currentAlignment switch
        {
            PageNumberPosition.BottomLeft or PageNumberPosition.TopLeft => 0,
            PageNumberPosition.BottomRight or PageNumberPosition.TopRight => -1,
            PageNumberPosition.BottomCenter or PageNumberPosition.TopCenter => -0.5,
            _ => throw new ArgumentOutOfRangeException(nameof(currentAlignment), currentAlignment, null)
        };
        return new Tuple<double, double>(horizontalOffsetMultiplicator, verticalOffsetMultiplicator);
    }

    private static void AddPageNumberToPage(Document outputDoc, Page outPage, string stampString, PdfTools.FourHeights.PdfToolbox.Pdf.Content.Font font, double fontSize, float posX, float posY, double horizontalAlignment, double verticalAlignment)
    {
        // Each call writes one text object into the page's existing content.
        using (var cg = new ContentGenerator(outPage.Content, false))
        {
            var text = Text.Create(outputDoc);
            using (var tg = new TextGenerator(text, font, fontSize))
            {
                var transform = AffineTransform.Identity;
                transform.Translate(posX, posY);
                // The second translation is applied after moving to the anchor, so the alignment
                // shift is measured from that point in the label's own width and the font's ascent
                // scaled by fontSize.
                transform.Translate(horizontalAlignment * tg.GetWidth(stampString), verticalAlignment * (-font.Ascent * fontSize));
                cg.Transform(transform);
                tg.Fill = _paint;
                tg.ShowLine(stampString);
            }
            cg.PaintText(text);
        }
    }

    private double[] RgbToCmyk(Color color)
    {
        var rPrime = color.R / 255.0;
        var gPrime = color.G / 255.0;
        var bPrime = color.B / 255.0;

        // K is 1 minus the largest RGB component.
        var k = Math.Min(1 - rPrime, 1 - gPrime);
        k = Math.Min(k, 1 - bPrime);

        // Pure black gives k = 1, which would make the divisions below divide by zero, so it
        // returns full black directly.
        if (k >= 1)
            return new double[] { 0, 0, 0, 1 };

        // Example: pure red (255, 0, 0) gives k = 0, c = 0, m = 1, y = 1.
        var c = (1 - rPrime - k) / (1 - k);
        var m = (1 - gPrime - k) / (1 - k);
        var y = (1 - bPrime - k) / (1 - k);

        return new double[] { c, m, y, k };
    }

    /// <summary>
    /// Returns the colour space and its components, all in the range 0 to 1.
    /// </summary>
    private Tuple<ProcessColorSpaceType, double[]> GetDeviceColorSpaceType(OutputFormat outputFormat, Color stampingColor)
    {
        var rPrime = stampingColor.R / 255.0;
        var bPrime = stampingColor.B / 255.0;
        var gPrime = stampingColor.G / 255.0;
        var colorComponents = new[] { rPrime, gPrime, bPrime };
        var processColorSpaceType = ProcessColorSpaceType.Rgb; //Default for OutputFormat.Pdf
        // Only PDF/X output switches to CMYK; every other format keeps the RGB components.
        if (outputFormat == OutputFormat.PdfX)
        {
            processColorSpaceType = ProcessColorSpaceType.Cmyk;
            colorComponents = RgbToCmyk(stampingColor);
        }
        return new Tuple<ProcessColorSpaceType, double[]>(processColorSpaceType, colorComponents);
    }
}
