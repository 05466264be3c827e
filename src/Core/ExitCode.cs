/*
 * The exit code with which the application ends.
 */
namespace taldario.PDFCreator.Core.StartupInterface;

public enum ExitCode
{
    Ok
}
