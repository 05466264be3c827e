/*
 * Tests of writing the PDF/A validation report.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using SystemInterface.IO;
using taldario.PDFCreator.Conversion.Jobs.Jobs;
using taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;
using taldario.PDFCreator.Conversion.Settings.Enums;
using taldario.PDFCreator.Utilities;
using taldario.PDFCreator.Utilities.IO;
using Xunit;

namespace Tests;

public class ValidationReportTests
{
    /// <summary>
    /// A single validator serves every test; its filename factory checks the real disk, so report
    /// names can avoid files that already exist.
    /// </summary>
    private static readonly PdfAValidator Validator = new(new VersionHelper(), new ApplicationNameProvider("PDF Maker", "Professional"), new UniqueFilenameFactory(new FileWrap()));

    [Fact]
    public void WriteValidationReport_WritesTheResponseBesideTheOutput()
    {
        var folder = TestPdfs.NewFolder();
        var job = NewJob(folder);
        job.Profile.OutputFormat = OutputFormat.PdfA2B;
        var response = new ValidationResponse
        {
            Successful = false,
            ErrorMessages = [new() { ErrorCode = "E1", Message = "First" }, new() { ErrorCode = "E2", Message = "Second" }]
        };

        // The converted path only supplies the "document" field as a bare file name; the report
        // goes beside the job's OutputFileTemplate as its base name plus ".report.json".
        var report = Validator.WriteValidationReport("/any/converted.pdf", job, response);

        Assert.Equal(Path.Combine(folder, "doc.report.json"), report);
        var json = JObject.Parse(File.ReadAllText(report));
        Assert.False((bool)json["is_valid"]);
        Assert.Equal("converted.pdf", (string)json["document"]);
        Assert.NotNull(json["validation_date"]);
        // PdfA2B is reported as "PDF/A-2b".
        Assert.Equal("PDF/A-2b", (string)json["validation_level"]);
        // The validator field joins the application name, the edition and the assembly version
        // with spaces.
        Assert.Equal("PDF Maker Professional " + typeof(PdfAValidator).Assembly.GetName().Version, (string)json["validator"]);
        Assert.Equal("E2", (string)json["validation_errors"][1]["error_code"]);
        Assert.Equal("Second", (string)json["validation_errors"][1]["message"]);
        // The JSON is indented: a newline and two spaces come before "document".
        Assert.Contains("\n  \"document\"", File.ReadAllText(report));
    }

    [Fact]
    public void WriteValidationReport_NamesUniquelyOrOverwritesAsTheProfileSays()
    {
        var folder = TestPdfs.NewFolder();
        var job = NewJob(folder);
        var valid = new ValidationResponse { Successful = true, ErrorMessages = [] };
        var first = Validator.WriteValidationReport("a.pdf", job, valid);
        // The text is read now, before the later calls write to the same folder.
        var firstText = File.ReadAllText(first);

        var second = Validator.WriteValidationReport("b.pdf", job, valid);
        job.Profile.AutoSave.ExistingFileBehaviour = AutoSaveExistingFileBehaviour.Overwrite;
        var third = Validator.WriteValidationReport("c.pdf", job, valid);

        // By default, a second report gets a "_2" suffix instead of replacing the first.
        Assert.Equal(Path.Combine(folder, "doc.report_2.json"), second);
        Assert.Equal("b.pdf", (string)JObject.Parse(File.ReadAllText(second))["document"]);
        // After the switch to Overwrite, the third report reuses the first report's path and
        // replaces its content.
        Assert.Equal(first, third);
        Assert.Equal("c.pdf", (string)JObject.Parse(File.ReadAllText(third))["document"]);
        Assert.Contains("\"a.pdf\"", firstText);
        Assert.Empty((JArray)JObject.Parse(firstText)["validation_errors"]);
    }

    [Fact]
    public void WriteValidationReport_IntoAMissingFolder_GivesNull()
    {
        // The output template points into a folder that does not exist, and writing the report
        // there gives null.
        var job = NewJob(Path.Combine(TestPdfs.NewFolder(), "missing"));

        Assert.Null(Validator.WriteValidationReport("a.pdf", job, new ValidationResponse { ErrorMessages = new List<ValidationErrorResult>() }));
    }

    /// <summary>
    /// Only the output template is set; everything else comes from a default job and profile.
    /// </summary>
    private static Job NewJob(string folder) => new() { OutputFileTemplate = Path.Combine(folder, "doc.pdf") };
}
