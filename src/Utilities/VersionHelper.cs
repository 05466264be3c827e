/*
 * Gives the application's version: the version of this assembly.
 */
using System;

namespace taldario.PDFCreator.Utilities;

public interface IVersionHelper
{
    Version ApplicationVersion { get; }
}

public class VersionHelper : IVersionHelper
{
    public Version ApplicationVersion => typeof(VersionHelper).Assembly.GetName().Version;
}
