/*
 * The parts of a conversion profile that the PDF processing steps read: page numbers, cover and
 * attachment files, auto-save behaviour and the output format.
 */
using System.Collections.Generic;
using System.Drawing;
using taldario.PDFCreator.Conversion.Settings.Enums;

namespace taldario.PDFCreator.Conversion.Settings;

public class ConversionProfile
{
    public PageNumbers PageNumbers { get; set; } = new();
    public CoverPage CoverPage { get; set; } = new();
    public AttachmentPage AttachmentPage { get; set; } = new();
    public AutoSave AutoSave { get; set; } = new();
    public OutputFormat OutputFormat { get; set; } = OutputFormat.Pdf;
}

public class PageNumbers
{
    /// <summary>
    /// The first physical page, counted from 1, that gets a number.
    /// </summary>
    public int BeginOn { get; set; } = 1;

    /// <summary>
    /// The number printed on the page BeginOn.
    /// </summary>
    public int BeginWith { get; set; } = 1;

    /// <summary>
    /// Text with the placeholders &lt;PageNumber&gt; and &lt;NumberOfPages&gt;.
    /// </summary>
    public string Format { get; set; } = "<PageNumber>";

    public Color FontColor { get; set; } = Color.Black;
    public float FontSize { get; set; } = 10;
    public float HorizontalOffset { get; set; } = 30;
    public float VerticalOffset { get; set; } = 30;
    public bool UseRomanNumerals { get; set; }
    public PageNumberPosition Position { get; set; } = PageNumberPosition.BottomRight;
    public bool AlternateCorner { get; set; }

    /// <summary>
    /// A font file path, or a file name in the system fonts folder.
    /// </summary>
    public string FontFile { get; set; } = "arial.ttf";
}

public class CoverPage
{
    public List<string> Files { get; set; } = [];
}

public class AttachmentPage
{
    public List<string> Files { get; set; } = [];
}

public class AutoSave
{
    public AutoSaveExistingFileBehaviour ExistingFileBehaviour { get; set; } = AutoSaveExistingFileBehaviour.CreateUniqueName;
}
