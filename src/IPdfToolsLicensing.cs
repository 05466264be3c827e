/*
 * Declares a settable exit code and a boolean Apply operation.
 */
using taldario.PDFCreator.Core.StartupInterface;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public interface IPdfToolsLicensing
{
    ExitCode ExitCode { get; set; }

    bool Apply();
}
