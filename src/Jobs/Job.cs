/*
 * A conversion job: where its output goes and the profile that it runs with.
 */
using taldario.PDFCreator.Conversion.Settings;

namespace taldario.PDFCreator.Conversion.Jobs.Jobs;

public class Job
{
    public string OutputFileTemplate { get; set; }
    public ConversionProfile Profile { get; set; } = new();
}
