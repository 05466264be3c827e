/*
 * Tests of stamping page numbers: the stamped labels read back from the output, the rules of
 * PageNumbersHelper and a font that cannot be found.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using PdfTools.FourHeights.PdfToolbox.Pdf.Content;
using SystemInterface.IO;
using taldario.PDFCreator.Conversion.Jobs;
using taldario.PDFCreator.Conversion.Processing.PdfProcessingInterface;
using taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;
using taldario.PDFCreator.Conversion.Settings;
using taldario.PDFCreator.Conversion.Settings.Enums;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Graphics.Colors;
using Xunit;

namespace Tests;

/// <summary>
/// The tests load a font from a fixed system path, so that font has to be installed on the machine
/// that runs them.
/// </summary>
public class PageNumbersTests
{
    private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

    [Fact]
    public void AddPageNumbers_StampsNumbersFromBeginOnInTheCornerFontAndColour()
    {
        var folder = TestPdfs.NewFolder();
        // Four 400 x 800 pages; the output intent profile bytes are supplied so the test can check
        // that they survive the stamping.
        var input = TestPdfs.Make(folder, "input", [400, 400, 400, 400], outputIntentProfile: [1, 2, 3]);
        var profile = new ConversionProfile();
        var pageNumbers = profile.PageNumbers;
        (pageNumbers.BeginOn, pageNumbers.BeginWith, pageNumbers.Format) = (3, 1, "<PageNumber>");
        (pageNumbers.FontFile, pageNumbers.FontSize, pageNumbers.FontColor) = (FontFile, 12, Color.Red);
        (pageNumbers.Position, pageNumbers.HorizontalOffset, pageNumbers.VerticalOffset) = (PageNumberPosition.BottomRight, 20, 20);

        // With BeginOn 3 and BeginWith 1, pages 1 and 2 stay blank, page 3 gets "1" and page 4
        // gets "2".
        var result = new PdfToolsPageNumbersAdder(new FileWrap()).AddPageNumbers(input, profile);

        Assert.Equal(Path.Combine(folder, "input_pagenumbers.pdf"), result);
        Assert.False(File.Exists(input));
        using var document = UglyToad.PdfPig.PdfDocument.Open(result);
        Assert.Equal(["", "", "1", "2"], document.GetPages().Select(p => p.Text));
        var label = document.GetPage(4).Letters;
        // BottomRight with a horizontal offset of 20 puts the label's right end at 400 - 20 = 380,
        // and the vertical offset of 20 puts its baseline at y 20.
        Assert.Equal(380, label[^1].EndBaseLine.X, 0.01);
        Assert.Equal(20, label[0].StartBaseLine.Y, 0.01);
        Assert.Equal(12, label[0].PointSize, 0.01);
        // Only the suffix is checked, because an embedded font subset carries a tag before the
        // plus sign.
        Assert.EndsWith("+DejaVu Sans", label[0].FontName);
        // Outside PDF/X, Color.Red is written as RGB (1, 0, 0).
        Assert.Equal((1.0, 0.0, 0.0), label[0].Color.ToRGBValues());
        // PdfSharp reads the raw catalog to confirm that the output intent and its profile stream
        // bytes [1, 2, 3] are carried into the result.
        using var written = PdfSharp.Pdf.IO.PdfReader.Open(result, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
        var outputIntent = written.Internals.Catalog.Elements.GetArray("/OutputIntents").Elements.GetDictionary(0);
        Assert.Equal([1, 2, 3], outputIntent.Elements.GetDictionary("/DestOutputProfile").Stream.UnfilteredValue);
    }

    [Fact]
    public void AddPageNumbers_AlternatesTopCornersWithRomanNumeralsInCmykForPdfX()
    {
        var folder = TestPdfs.NewFolder();
        var input = TestPdfs.Make(folder, "input", [400, 400, 400, 400]);
        // With PdfX output the colour is expected in CMYK: Color.Blue comes back as (1, 1, 0, 0).
        var profile = new ConversionProfile { OutputFormat = OutputFormat.PdfX };
        var pageNumbers = profile.PageNumbers;
        (pageNumbers.Format, pageNumbers.UseRomanNumerals, pageNumbers.AlternateCorner) = ("Page <PageNumber> of <NumberOfPages>", true, true);
        (pageNumbers.FontFile, pageNumbers.FontSize, pageNumbers.FontColor) = (FontFile, 12, Color.Blue);
        (pageNumbers.Position, pageNumbers.HorizontalOffset, pageNumbers.VerticalOffset) = (PageNumberPosition.TopLeft, 20, 20);
        using var fontStream = File.OpenRead(FontFile);
        // The ascent is per unit of font size; scaled by 12 pt, it gives the expected baseline of
        // a label hung from the top edge.
        var ascent = Font.Create(null, fontStream, true).Ascent;

        var result = new PdfToolsPageNumbersAdder(new FileWrap()).AddPageNumbers(input, profile);

        using var document = UglyToad.PdfPig.PdfDocument.Open(result);
        var page1 = document.GetPage(1).Letters;
        var page2 = document.GetPage(2).Letters;
        Assert.Equal("PageIofIV", string.Concat(page1.Select(l => l.Value)).Replace(" ", ""));
        Assert.Equal("PageIIofIV", string.Concat(page2.Select(l => l.Value)).Replace(" ", ""));
        // Page 1 keeps TopLeft, so x is the offset 20 and the baseline sits 800 - 20 - ascent * 12
        // above the bottom.
        Assert.Equal(20, page1[0].StartBaseLine.X, 0.01);
        Assert.Equal(800 - 20 - ascent * 12, page1[0].StartBaseLine.Y, 0.01);
        // With AlternateCorner, page 2 moves to TopRight, so the label ends at 400 - 20 = 380;
        // this check allows a looser tolerance of 0.25.
        Assert.Equal(380, page2[^1].EndBaseLine.X, 0.25);
        Assert.Equal(new CMYKColor(1, 1, 0, 0), page1[0].Color);
    }

    [Fact]
    public void AddPageNumbers_WithAFontThatIsNowhere_GivesUnknownErrorFromFontDetection()
    {
        var folder = TestPdfs.NewFolder();
        var profile = new ConversionProfile();
        profile.PageNumbers.FontFile = Path.Combine(folder, "missing.ttf");

        var error = Assert.Throws<ProcessingException>(() => new PdfToolsPageNumbersAdder(new FileWrap()).AddPageNumbers(TestPdfs.Make(folder, "input", [400]), profile));

        // The font detection error is wrapped: the outer code is Unknown, and the inner
        // ProcessingException carries the font path detection code.
        Assert.Equal(ErrorCode.Unknown, error.ErrorCode);
        Assert.Equal(ErrorCode.WrongFont_ErrorDuringFontPathDetection, Assert.IsType<ProcessingException>(error.InnerException).ErrorCode);
    }

    /// <summary>
    /// Both placeholders are filled in, and roman mode converts the number and the total alike: 14
    /// becomes XIV and 1994 becomes MCMXCIV.
    /// </summary>
    [Theory]
    [InlineData("<PageNumber>", 3, 10, false, "3")]
    [InlineData("Page <PageNumber> of <NumberOfPages>", 2, 4, false, "Page 2 of 4")]
    [InlineData("<PageNumber>/<NumberOfPages>", 14, 1994, true, "XIV/MCMXCIV")]
    public void FormatPageNumber_FillsNumberAndTotal(string format, int number, int total, bool roman, string expected)
    {
        Assert.Equal(expected, new PageNumbersHelper().FormatPageNumber(format, number, total, roman));
    }

    /// <summary>
    /// Left and right swap, while a centre position stays as it is.
    /// </summary>
    [Theory]
    [InlineData(PageNumberPosition.TopLeft, PageNumberPosition.TopRight)]
    [InlineData(PageNumberPosition.BottomRight, PageNumberPosition.BottomLeft)]
    [InlineData(PageNumberPosition.BottomCenter, PageNumberPosition.BottomCenter)]
    public void Alternate_SwapsLeftAndRightAndKeepsCentre(PageNumberPosition position, PageNumberPosition expected)
    {
        Assert.Equal(expected, new PageNumbersHelper().Alternate(position));
    }

    /// <summary>
    /// The arguments are horizontal offset 20, vertical offset 30, page height 800 and width 400:
    /// TopLeft gives (20, 800 - 30 = 770), TopCenter takes x from the middle 400 / 2 = 200, and
    /// BottomRight gives (400 - 20 = 380, 30).
    /// </summary>
    [Theory]
    [InlineData(PageNumberPosition.TopLeft, 20, 770)]
    [InlineData(PageNumberPosition.TopCenter, 200, 770)]
    [InlineData(PageNumberPosition.BottomRight, 380, 30)]
    public void CalculateUserOffset_MeasuresFromTheCornersEdges(PageNumberPosition position, float x, float y)
    {
        Assert.Equal((x, y), new PageNumbersHelper().CalculateUserOffset(20, 30, 800, 400, position));
    }
}
