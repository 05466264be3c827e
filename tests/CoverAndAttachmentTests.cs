/*
 * Tests of adding cover and attachment pages, the default proxy and the licence key resource.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using taldario.PDFCreator.Conversion.Jobs;
using taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;
using taldario.PDFCreator.Conversion.Settings;
using Xunit;

namespace Tests;

/// <summary>
/// Each test makes its own PDFs in a fresh temp folder, and every page is told apart by its width,
/// so the order of widths in a result shows where each source document's pages ended up.
/// </summary>
public class CoverAndAttachmentTests
{
    [Fact]
    public void AddCover_PutsCoverPagesBeforeTheInputAndKeepsItsMetadata()
    {
        var folder = TestPdfs.NewFolder();
        var input = TestPdfs.Make(folder, "input", [300, 310, 320]);
        var profile = new ConversionProfile();
        profile.CoverPage.Files = [TestPdfs.Make(folder, "cover1", [201]), TestPdfs.Make(folder, "cover2", [202, 203])];

        // The profile lists the cover files, and the adder takes the input path and returns the
        // path of a new combined file.
        var result = new PdfToolsCoverAdder().AddCover(input, profile);

        // The result is written beside the input, with "_cover" added to the input's base name.
        Assert.Equal(Path.Combine(folder, "input_cover.pdf"), result);
        // Cover files come first in list order (201, then 202 and 203), followed by the three
        // input pages.
        Assert.Equal([201, 202, 203, 300, 310, 320], TestPdfs.PageWidths(result));
        // Title and author must match the values written for the input, not those of the cover
        // files, which TestPdfs.Make gives titles of their own.
        AssertInputMetadata(result);
        // The input file is gone after the call, so the adder removes it once the combined file
        // exists.
        Assert.False(File.Exists(input));
    }

    [Fact]
    public void AddAttachment_PutsAttachmentPagesAfterTheInputAndKeepsItsMetadata()
    {
        var folder = TestPdfs.NewFolder();
        var input = TestPdfs.Make(folder, "input", [300, 310, 320]);
        var profile = new ConversionProfile();
        profile.AttachmentPage.Files = [TestPdfs.Make(folder, "attachment1", [201, 202]), TestPdfs.Make(folder, "attachment2", [203])];

        var result = new PdfToolsAttachmentAdder().AddAttachment(input, profile);

        Assert.Equal(Path.Combine(folder, "input_attachment.pdf"), result);
        // Attachment pages follow the input pages, again in the order of the list.
        Assert.Equal([300, 310, 320, 201, 202, 203], TestPdfs.PageWidths(result));
        AssertInputMetadata(result);
        Assert.False(File.Exists(input));
    }

    [Fact]
    public void MissingCoverOrAttachmentFile_GivesConversionError()
    {
        var folder = TestPdfs.NewFolder();
        var profile = new ConversionProfile();
        profile.CoverPage.Files = [Path.Combine(folder, "missing.pdf")];
        // Both lists name the same missing path, so one setup serves both adders.
        profile.AttachmentPage.Files = profile.CoverPage.Files;

        var coverError = Assert.Throws<ProcessingException>(() => new PdfToolsCoverAdder().AddCover(TestPdfs.Make(folder, "a", [300]), profile));
        var attachmentError = Assert.Throws<ProcessingException>(() => new PdfToolsAttachmentAdder().AddAttachment(TestPdfs.Make(folder, "b", [300]), profile));

        Assert.Equal(ErrorCode.PdfEngine_AddCover_ConversionError, coverError.ErrorCode);
        Assert.Equal(ErrorCode.PdfEngine_AddAttachment_ConversionError, attachmentError.ErrorCode);
        // For the attachment error, the missing file also shows up as the inner exception; the
        // cover error is checked only by its code.
        Assert.IsType<FileNotFoundException>(attachmentError.InnerException);
    }

    [Fact]
    public void DefaultAddress_IsWhatTheDefaultProxyGives()
    {
        // The default proxy is process-wide, so it is saved here and put back in finally for the
        // tests that run after this one.
        var defaultProxy = HttpClient.DefaultProxy;
        try
        {
            HttpClient.DefaultProxy = new WebProxy("http://localhost:3128");
            // The wrapper's DefaultAddress is expected to be the address of whatever proxy
            // HttpClient.DefaultProxy holds at the time.
            Assert.Equal(new Uri("http://localhost:3128/"), new DefaultIWebProxyWrapper().DefaultAddress);
        }
        finally
        {
            HttpClient.DefaultProxy = defaultProxy;
        }
    }

    [Fact]
    public void LicenseKeys_AnswerFromTheEmbeddedResource()
    {
        Assert.Equal("", LicenseKeys.Encrypted_PdfToolboxKey);
    }

    /// <summary>
    /// Shared check that the output carries the metadata TestPdfs.Make wrote for the file named
    /// "input".
    /// </summary>
    private static void AssertInputMetadata(string pdf)
    {
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdf);
        Assert.Equal("Title of input", document.Information.Title);
        Assert.Equal("Jane Doe", document.Information.Author);
    }
}
