/*
 * Stand-in for the SystemInterface wrapper library (not served by any registry): the file
 * interface that src/ uses, and its plain implementation over System.IO.File.
 */
namespace SystemInterface.IO;

public interface IFile
{
    bool Exists(string path);
}

public class FileWrap : IFile
{
    public bool Exists(string path) => System.IO.File.Exists(path);
}
