/*
 * Enumerations of the conversion settings. The Description of an output format is its name as a
 * validation report gives it.
 */
using System.ComponentModel;

namespace taldario.PDFCreator.Conversion.Settings.Enums;

public enum OutputFormat
{
    [Description("PDF")] Pdf,
    [Description("PDF/A-1b")] PdfA1B,
    [Description("PDF/A-2b")] PdfA2B,
    [Description("PDF/A-3b")] PdfA3B,
    [Description("PDF/X")] PdfX
}

public enum AutoSaveExistingFileBehaviour
{
    Overwrite,
    CreateUniqueName
}

public enum PageNumberPosition
{
    TopLeft,
    TopCenter,
    TopRight,
    BottomLeft,
    BottomCenter,
    BottomRight
}
