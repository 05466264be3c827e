/*
 * Test helper: makes PDFs in a fresh temp folder, their pages told apart by their widths.
 */
using System;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;

namespace Tests;

/// <summary>
/// Every page is 800 pt tall and as wide as its value in the list, so a document's page order can
/// be read back as a list of widths.
/// </summary>
public static class TestPdfs
{
    /// <summary>
    /// A GUID-named folder under the temp path keeps each test's files apart from those of other
    /// tests.
    /// </summary>
    public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public static string Make(string folder, string name, int[] pageWidths, byte[] outputIntentProfile = null)
    {
        using var document = new PdfDocument();
        // The title contains the name, so a test can tell from the metadata which source file an
        // output took it from.
        document.Info.Title = "Title of " + name;
        document.Info.Author = "Jane Doe";
        foreach (var width in pageWidths)
        {
            var page = document.AddPage();
            page.Width = PdfSharp.Drawing.XUnit.FromPoint(width);
            page.Height = PdfSharp.Drawing.XUnit.FromPoint(800);
        }
        // When profile bytes are given, they become a stream with /N 3, referenced as
        // /DestOutputProfile by a single intent in the catalog's /OutputIntents array.
        if (outputIntentProfile is not null)
        {
            var profile = new PdfDictionary(document);
            profile.CreateStream(outputIntentProfile);
            profile.Elements.SetInteger("/N", 3);
            // The profile is added as a document object so that the intent can point at it through
            // SetReference.
            document.Internals.AddObject(profile);
            var intent = new PdfDictionary(document);
            intent.Elements.SetReference("/DestOutputProfile", profile);
            document.Internals.Catalog.Elements["/OutputIntents"] = new PdfArray(document, intent);
        }
        var path = Path.Combine(folder, name + ".pdf");
        document.Save(path);
        return path;
    }

    public static int[] PageWidths(string path)
    {
        using var document = UglyToad.PdfPig.PdfDocument.Open(path);
        // Widths are rounded to whole points so they compare with the ints that were passed to
        // Make.
        return document.GetPages().Select(p => (int)Math.Round(p.Width)).ToArray();
    }
}
