/*
 * Holds the outcome of a PDF/A validation: a success flag, the paths of the converted file and the
 * report file, and the error codes with their messages.
 */
using System.Collections.Generic;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public class ValidationResponse
{
    public bool Successful { get; set; }
    public string ConvertedFile { get; set; }
    public string ValidationReportFile { get; set; }
    public List<ValidationErrorResult> ErrorMessages { get; set; }
}

public class ValidationErrorResult
{
    public string ErrorCode;
    public string Message;
}
