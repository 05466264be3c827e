/*
 * Declares one parameterless operation for adding a platform library path.
 */
namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public interface ILibPathHelper
{
    void AddPlatformLibPath();
}
