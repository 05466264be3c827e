/*
 * Makes file names that no existing file takes: the path itself when it is free, else the first
 * free one of name_2.ext, name_3.ext, ...
 */
using System.IO;
using SystemInterface.IO;

namespace taldario.PDFCreator.Utilities.IO;

public interface IUniqueFilenameFactory
{
    UniqueFilename Build(string filename);
}

public class UniqueFilenameFactory : IUniqueFilenameFactory
{
    private readonly IFile _file;

    public UniqueFilenameFactory(IFile file)
    {
        _file = file;
    }

    public UniqueFilename Build(string filename) => new(filename, _file);
}

public class UniqueFilename
{
    private readonly string _filename;
    private readonly IFile _file;

    public UniqueFilename(string filename, IFile file)
    {
        _filename = filename;
        _file = file;
    }

    public string CreateUniqueFileName()
    {
        var directory = Path.GetDirectoryName(_filename) ?? "";
        var name = Path.GetFileNameWithoutExtension(_filename);
        var extension = Path.GetExtension(_filename);
        var uniqueFilename = _filename;
        for (var i = 2; _file.Exists(uniqueFilename); i++)
            uniqueFilename = Path.Combine(directory, name + "_" + i + extension);
        return uniqueFilename;
    }
}
