/*
 * Stand-in for the content types of the commercial PdfTools.FourHeights.PdfToolbox SDK, handing
 * the work on to PDFsharp: fonts from a stream, process colour spaces, paints, ICC output intents,
 * and text drawn into a page. Positions are PDF points from the page's bottom-left corner.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;

namespace PdfTools.FourHeights.PdfToolbox.Pdf.Content;

public class Font
{
    private static readonly StreamFontResolver Resolver = new();
    private readonly string _faceName;

    static Font() => GlobalFontSettings.FontResolver = Resolver;

    private Font(string faceName)
    {
        _faceName = faceName;
        var metrics = CreateXFont(1).Metrics;
        Ascent = (double)metrics.Ascent / metrics.UnitsPerEm;
    }

    /// <summary>
    /// The ascent as a fraction of the font size.
    /// </summary>
    public double Ascent { get; }

    /// <summary>
    /// PDFsharp always embeds the glyphs that are used, so embed is not needed.
    /// </summary>
    public static Font Create(Document document, Stream stream, bool embed)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return new Font(Resolver.Register(buffer.ToArray()));
    }

    internal XFont CreateXFont(double fontSize) =>
        new(_faceName, fontSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));

    /// <summary>
    /// Serves each font file under a name made from its content, so the same file is loaded once.
    /// </summary>
    private class StreamFontResolver : IFontResolver
    {
        private readonly ConcurrentDictionary<string, byte[]> _fonts = new();

        public string Register(byte[] fontData)
        {
            var faceName = Convert.ToHexString(SHA256.HashData(fontData));
            _fonts.TryAdd(faceName, fontData);
            return faceName;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            _fonts.ContainsKey(familyName) ? new FontResolverInfo(familyName) : null;

        public byte[] GetFont(string faceName) => _fonts[faceName];
    }
}

public enum ProcessColorSpaceType
{
    Rgb,
    Cmyk
}

public class ColorSpace
{
    internal ProcessColorSpaceType Type { get; private init; }

    public static ColorSpace CreateProcessColorSpace(Document document, ProcessColorSpaceType type) => new() { Type = type };
}

/// <summary>
/// An ICC profile, as a document's output intent carries it.
/// </summary>
public class IccBasedColorSpace
{
    private readonly byte[] _profile;
    private readonly int _components;

    private IccBasedColorSpace(byte[] profile, int components)
    {
        _profile = profile;
        _components = components;
    }

    public static IccBasedColorSpace Copy(Document document, IccBasedColorSpace colorSpace) => new(colorSpace._profile, colorSpace._components);

    internal static IccBasedColorSpace ReadOutputIntent(PdfDocument pdf)
    {
        var intent = pdf.Internals.Catalog.Elements.GetArray("/OutputIntents")?.Elements.GetDictionary(0);
        var profile = intent?.Elements.GetDictionary("/DestOutputProfile");
        return profile?.Stream is null ? null : new IccBasedColorSpace(profile.Stream.UnfilteredValue, profile.Elements.GetInteger("/N"));
    }

    internal void WriteOutputIntent(PdfDocument pdf)
    {
        var profile = new PdfDictionary(pdf);
        profile.CreateStream(_profile);
        profile.Elements.SetInteger("/N", _components);
        pdf.Internals.AddObject(profile);

        var intent = new PdfDictionary(pdf);
        intent.Elements.SetName("/Type", "/OutputIntent");
        intent.Elements.SetName("/S", "/GTS_PDFA1");
        intent.Elements.SetString("/OutputConditionIdentifier", "Custom");
        intent.Elements.SetReference("/DestOutputProfile", profile);
        pdf.Internals.Catalog.Elements["/OutputIntents"] = new PdfArray(pdf, intent);
    }
}

public class Transparency
{
    public Transparency(double alpha) => Alpha = alpha;

    internal double Alpha { get; }
}

public class Paint
{
    internal XColor Color { get; private init; }

    /// <summary>
    /// The components lie between 0 and 1: three for RGB, four for CMYK.
    /// </summary>
    public static Paint Create(Document document, ColorSpace colorSpace, double[] components, Transparency transparency)
    {
        // PDFsharp writes every colour in the document's colour mode.
        if (colorSpace.Type == ProcessColorSpaceType.Cmyk)
            document.Pdf.Options.ColorMode = PdfColorMode.Cmyk;
        var color = colorSpace.Type == ProcessColorSpaceType.Cmyk
            ? XColor.FromCmyk(transparency.Alpha, components[0], components[1], components[2], components[3])
            : XColor.FromArgb(ToByte(transparency.Alpha), ToByte(components[0]), ToByte(components[1]), ToByte(components[2]));
        return new Paint { Color = color };
    }

    private static int ToByte(double component) => (int)Math.Round(component * 255);
}

/// <summary>
/// Text lines that a TextGenerator laid out, waiting for ContentGenerator.PaintText.
/// </summary>
public class Text
{
    internal List<(string Line, XFont Font, XColor Color)> Lines { get; } = [];

    public static Text Create(Document document) => new();
}

public class TextGenerator : IDisposable
{
    private readonly Text _text;
    private readonly XFont _font;

    public TextGenerator(Text text, Font font, double fontSize)
    {
        _text = text;
        _font = font.CreateXFont(fontSize);
    }

    public Paint Fill { get; set; }

    /// <summary>
    /// The width in points of the string in this generator's font and size.
    /// </summary>
    public double GetWidth(string text)
    {
        var measure = XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards);
        return measure.MeasureString(text, _font).Width;
    }

    /// <summary>
    /// Adds the line with its baseline at the text origin; every caller shows one line.
    /// </summary>
    public void ShowLine(string line) => _text.Lines.Add((line, _font, Fill.Color));

    public void Dispose()
    {
    }
}

public class ContentGenerator : IDisposable
{
    private readonly XGraphics _graphics;
    private AffineTransform _transform = AffineTransform.Identity;

    public ContentGenerator(PdfPage content, bool prepend) =>
        _graphics = XGraphics.FromPdfPage(content, prepend ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append);

    /// <summary>
    /// Moves the origin of what is painted next by the transform.
    /// </summary>
    public void Transform(AffineTransform transform) => _transform.Translate(transform.OffsetX, transform.OffsetY);

    public void PaintText(Text text)
    {
        // PDFsharp measures from the top-left corner downwards.
        var pageHeight = _graphics.PageSize.Height;
        foreach (var (line, font, color) in text.Lines)
            _graphics.DrawString(line, font, new XSolidBrush(color), _transform.OffsetX, pageHeight - _transform.OffsetY);
    }

    public void Dispose() => _graphics.Dispose();
}
