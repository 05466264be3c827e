/*
 * Finds the file of a font: a path that exists is taken as it is, else the name is looked up in
 * the system fonts folder.
 */
using System;
using System.IO;
using SystemInterface.IO;

namespace taldario.PDFCreator.Utilities;

public class FontPathHelper
{
    private readonly IFile _file;

    public FontPathHelper(IFile file)
    {
        _file = file;
    }

    public bool TryGetFontPath(string fontFile, out string fontPath)
    {
        fontPath = fontFile;
        if (_file.Exists(fontPath))
            return true;

        var fontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        fontPath = Path.Combine(fontsFolder, fontFile);
        return fontsFolder != "" && _file.Exists(fontPath);
    }
}
