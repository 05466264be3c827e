/*
 * The error codes of the PDF processing steps, and the exception that carries one to the caller.
 */
using System;

namespace taldario.PDFCreator.Conversion.Jobs;

public enum ErrorCode
{
    Unknown,
    PdfEngine_AddCover_ConversionError,
    PdfEngine_AddCover_ConformanceError,
    PdfEngine_AddAttachment_ConversionError,
    PdfEngine_AddAttachment_ConformanceError,
    WrongFont_ErrorDuringFontPathDetection
}

public class ProcessingException : Exception
{
    public ProcessingException(string message, ErrorCode errorCode, Exception innerException = null)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
    }

    public ErrorCode ErrorCode { get; }
}
