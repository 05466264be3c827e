/*
 * Gives the application's name with its edition, as whoever creates it names them.
 */
namespace taldario.PDFCreator.Utilities;

public class ApplicationNameProvider
{
    private readonly string _applicationName;
    private readonly string _editionName;

    public ApplicationNameProvider(string applicationName, string editionName)
    {
        _applicationName = applicationName;
        _editionName = editionName;
    }

    /// <summary>
    /// Example: "PDF Maker" with "Professional" gives "PDF Maker Professional"; no edition gives the
    /// name alone.
    /// </summary>
    public string ApplicationNameWithEdition => string.IsNullOrEmpty(_editionName) ? _applicationName : _applicationName + " " + _editionName;
}
