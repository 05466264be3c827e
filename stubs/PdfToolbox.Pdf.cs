/*
 * Stand-in for the document types of the commercial PdfTools.FourHeights.PdfToolbox SDK, handing
 * the work on to PDFsharp. Opened documents are read for copying; a created document is written
 * to its stream when it is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfTools.FourHeights.PdfToolbox.Pdf.Content;

namespace PdfTools.FourHeights.PdfToolbox.Pdf;

public class Document : IDisposable
{
    private readonly Stream _outputStream;

    private Document(PdfDocument pdf, Stream outputStream)
    {
        Pdf = pdf;
        _outputStream = outputStream;
        Pages = new PageList(pdf, outputStream is null);
        Metadata = new Metadata(pdf.Info);
    }

    internal PdfDocument Pdf { get; }
    public PageList Pages { get; }
    public Metadata Metadata { get; }
    public IccBasedColorSpace OutputIntent { get; set; }

    /// <summary>
    /// The PDF/A part and level that the XMP metadata declares, such as "PDF/A-2b", or null. A
    /// created document keeps the one it is given but writes none, because PDFsharp replaces the
    /// XMP metadata when it saves.
    /// </summary>
    public string Conformance { get; private set; }

    public static Document Open(Stream stream) => Open(stream, "");

    public static Document Open(Stream stream, string password)
    {
        var document = new Document(PdfReader.Open(stream, password, PdfDocumentOpenMode.Import), null);
        document.OutputIntent = IccBasedColorSpace.ReadOutputIntent(document.Pdf);
        var xmp = document.Pdf.Internals.Catalog.Elements.GetDictionary("/Metadata")?.Stream?.UnfilteredValue;
        var declared = xmp is null ? Match.Empty : Regex.Match(Encoding.UTF8.GetString(xmp), @"pdfaid:part(?:>|="")(\d)(?:[\s\S]*?pdfaid:conformance(?:>|="")(\w))?");
        if (declared.Success) document.Conformance = "PDF/A-" + declared.Groups[1].Value + declared.Groups[2].Value.ToLowerInvariant();
        return document;
    }

    public static Document Create(Stream stream) => Create(stream, null, null);

    public static Document Create(Stream stream, string conformance, Encryption encryption)
    {
        return new Document(new PdfDocument(), stream) { Conformance = conformance };
    }

    public void Dispose()
    {
        // PDFsharp cannot write a document without pages, so a created document that got none
        // leaves its stream empty.
        if (_outputStream is not null && Pages.Count > 0)
        {
            Pages.RemoveCopiesNotAdded();
            OutputIntent?.WriteOutputIntent(Pdf);
            Pdf.Save(_outputStream, false);
        }
        Pdf.Dispose();
    }
}

/// <summary>
/// Null-safe: a missing entry reads as null, and null removes the entry.
/// </summary>
public class Metadata
{
    private readonly PdfDocumentInformation _info;

    internal Metadata(PdfDocumentInformation info) => _info = info;

    public string Author { get => Get("/Author"); set => Set("/Author", value); }
    public string Creator { get => Get("/Creator"); set => Set("/Creator", value); }
    public string Keywords { get => Get("/Keywords"); set => Set("/Keywords", value); }
    public string Subject { get => Get("/Subject"); set => Set("/Subject", value); }
    public string Title { get => Get("/Title"); set => Set("/Title", value); }

    public DateTime? CreationDate
    {
        get => _info.Elements.ContainsKey("/CreationDate") ? _info.CreationDate : null;
        set
        {
            if (value is null) _info.Elements.Remove("/CreationDate");
            else _info.CreationDate = value.Value;
        }
    }

    private string Get(string key) => _info.Elements.ContainsKey(key) ? _info.Elements.GetString(key) : null;

    private void Set(string key, string value)
    {
        if (value is null) _info.Elements.Remove(key);
        else _info.Elements.SetString(key, value);
    }
}

/// <summary>
/// The pages of an opened document, or the pages added so far to a created one.
/// </summary>
public class PageList : IEnumerable<Page>
{
    private readonly PdfDocument _pdf;
    private readonly List<Page> _pages;

    internal PageList(PdfDocument pdf, bool opened)
    {
        _pdf = pdf;
        _pages = opened ? pdf.Pages.Cast<PdfPage>().Select(p => new Page(p)).ToList() : [];
    }

    public int Count => _pages.Count;
    public Page this[int index] => _pages[index];

    /// <summary>
    /// Page.Copy already placed the copy in the PDF; adding it moves it behind the pages added
    /// before it.
    /// </summary>
    public void Add(Page page)
    {
        _pdf.Pages.MovePage(IndexInPdf(page.PdfPage), _pages.Count);
        _pages.Add(page);
    }

    internal void RemoveCopiesNotAdded()
    {
        while (_pdf.Pages.Count > _pages.Count)
            _pdf.Pages.RemoveAt(_pages.Count);
    }

    private int IndexInPdf(PdfPage pdfPage)
    {
        for (var i = 0; i < _pdf.Pages.Count; i++)
            if (ReferenceEquals(_pdf.Pages[i], pdfPage))
                return i;
        throw new ArgumentException("The page was not copied into this document.");
    }

    public IEnumerator<Page> GetEnumerator() => _pages.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Page
{
    internal Page(PdfPage pdfPage) => PdfPage = pdfPage;

    internal PdfPage PdfPage { get; }

    /// <summary>
    /// Width and height in points.
    /// </summary>
    public (double Width, double Height) Size => (PdfPage.Width.Point, PdfPage.Height.Point);

    /// <summary>
    /// The page's content, which a ContentGenerator draws into.
    /// </summary>
    public PdfPage Content => PdfPage;

    public static Page Copy(Document document, Page page, PageCopyOptions options) => new(document.Pdf.Pages.Add(page.PdfPage));
}

/// <summary>
/// The stand-in copies each page whole, with its content and resources.
/// </summary>
public class PageCopyOptions
{
}

/// <summary>
/// No caller encrypts, so the stand-in writes every document unencrypted.
/// </summary>
public class Encryption
{
}
