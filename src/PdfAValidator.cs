/*
 * Writes a JSON report of a PDF/A validation next to the job's output file and returns the report
 * path, or null if serializing or writing fails. The report takes the success flag and errors from
 * the response, adds the current time and the Description text of the profile's output format, and
 * names the application with its version. Properties are written in snake case and indented.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using taldario.PDFCreator.Conversion.Jobs.Jobs;
using taldario.PDFCreator.Conversion.Settings.Enums;
using taldario.PDFCreator.Utilities;
using taldario.PDFCreator.Utilities.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public class PdfAValidator
{
    private readonly IVersionHelper _versionHelper;
    private readonly ApplicationNameProvider _applicationNameProvider;
    private readonly IUniqueFilenameFactory _uniqueFilenameFactory;

    public PdfAValidator(
        IVersionHelper versionHelper,
        ApplicationNameProvider applicationNameProvider,
        IUniqueFilenameFactory uniqueFilenameFactory)
    {
        _versionHelper = versionHelper;
        _applicationNameProvider = applicationNameProvider;
        _uniqueFilenameFactory = uniqueFilenameFactory;
    }

    public string WriteValidationReport(string pdfaFile, Job job, ValidationResponse response)
    {
        // ChangeExtension replaces only the last extension, so a template out/doc.pdf becomes
        // out/doc.report.json.
        var validationReportFile = Path.ChangeExtension(job.OutputFileTemplate, "report.json");

        var validationReport = new PdfAValidationReport
        {
            IsValid = response.Successful,
            ValidationDate = DateTime.Now,
            Document = Path.GetFileName(pdfaFile),
            ValidationLevel = GetOutputFormatDescription(job.Profile.OutputFormat),
            Validator = GetApplicationNameWithVersion()
        };
        // The error list is only replaced when the response has errors, so a valid result still
        // serializes an empty array.
        if (response.ErrorMessages.Count > 0)
            validationReport.ValidationErrors = response.ErrorMessages;

        try
        {
            var snakeCase = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            };
            var jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = snakeCase,
                Formatting = Formatting.Indented
            };
            var json = JsonConvert.SerializeObject(validationReport, jsonSettings);

            // Only CreateUniqueName changes the path; with any other setting WriteAllText
            // overwrites an existing report.
            if (job.Profile.AutoSave.ExistingFileBehaviour == AutoSaveExistingFileBehaviour.CreateUniqueName)
                validationReportFile = _uniqueFilenameFactory.Build(validationReportFile).CreateUniqueFileName();

            File.WriteAllText(validationReportFile, json);
            return validationReportFile;
        }
        catch (Exception)
        {
            // Any failure in serializing, naming or writing yields null rather than an exception,
            // so callers must check for null.
            return null;
        }
    }

    private string GetOutputFormatDescription(OutputFormat outputFormat)
    {
        // Finds the enum member by name and returns the text of its first DescriptionAttribute; a
        // member without one makes the index throw IndexOutOfRangeException.
        return ((DescriptionAttribute)typeof(OutputFormat).GetMember(outputFormat.ToString())[0]
            .GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
    }

    private string GetApplicationNameWithVersion()
    {
        return _applicationNameProvider.ApplicationNameWithEdition + " " + _versionHelper.ApplicationVersion;
    }
}

public class PdfAValidationReport
{
    public bool IsValid { get; set; }
    public string Document { get; set; }
    public DateTime ValidationDate { get; set; }
    public string ValidationLevel { get; set; }
    public string Validator { get; set; }
    /// <summary>
    /// Starts as an empty list so that validation_errors is written as an empty array and not as
    /// null.
    /// </summary>
    public List<ValidationErrorResult> ValidationErrors { get; set; } = [];
}
