/*
 * Example caller of the library: adds a cover, an attachment and page numbers to a copy of a PDF,
 * writes a validation report for the result, finds the user tokens in a line of text and prints
 * the default proxy address.
 * Usage: Example input.pdf cover.pdf attachment.pdf font.ttf "text with [[[Title:tokens]]]"
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;
using SystemInterface.IO;
using taldario.PDFCreator.Conversion.Jobs.Jobs;
using taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;
using taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing.PdfParser.UserTokenParser;
using taldario.PDFCreator.Utilities;
using taldario.PDFCreator.Utilities.IO;

var (input, cover, attachment, font, textLine) = (args[0], args[1], args[2], args[3], args[4]);
var file = new FileWrap();
var job = new Job();
job.Profile.CoverPage.Files.Add(cover);
job.Profile.AttachmentPage.Files.Add(attachment);
job.Profile.PageNumbers.FontFile = font;
job.Profile.PageNumbers.Format = "Page <PageNumber> of <NumberOfPages>";

// Each step deletes its input, so the steps work on a copy.
var pdfFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(input))!, Path.GetFileNameWithoutExtension(input) + "_example.pdf");
File.Copy(input, pdfFile, true);
pdfFile = new PdfToolsCoverAdder().AddCover(pdfFile, job.Profile);
Console.WriteLine("With cover: " + pdfFile);
pdfFile = new PdfToolsAttachmentAdder().AddAttachment(pdfFile, job.Profile);
Console.WriteLine("With attachment: " + pdfFile);
pdfFile = new PdfToolsPageNumbersAdder(file).AddPageNumbers(pdfFile, job.Profile);
Console.WriteLine("With page numbers: " + pdfFile);

// The PDF/A validator itself is not part of this library, so no check was made.
job.OutputFileTemplate = pdfFile;
var response = new ValidationResponse
{
    Successful = false,
    ErrorMessages = [new ValidationErrorResult { ErrorCode = "NotValidated", Message = "No PDF/A validator ran." }]
};
var validator = new PdfAValidator(new VersionHelper(), new ApplicationNameProvider("PDF Maker", "Example"), new UniqueFilenameFactory(file));
Console.WriteLine("Validation report: " + validator.WriteValidationReport(pdfFile, job, response));

// The text line is laid out as one text element: 12 pt characters, 6 pt apart, on one baseline.
var positions = textLine.Select((_, i) => new Quadrilateral(new(6 * i, 0), new(6 * i + 6, 0), new(6 * i + 6, 12), new(6 * i, 12))).ToList();
var elements = new List<ParserStateContentElement> { new(new ParserStateTextFragment(textLine, positions, 12)) };
foreach (var token in new UserTokenParser("[[[", "]]]").ParseTokens(elements))
    Console.WriteLine($"Token: {token.Name} = {token.Value}");

Console.WriteLine("Default proxy: " + new DefaultIWebProxyWrapper().DefaultAddress);
