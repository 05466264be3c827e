/*
 * One content element of a page, in reading order. A text element holds its text fragments; any
 * other element (an image, a path) holds none.
 */
using System.Collections.Generic;
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing.PdfParser.UserTokenParser;

public class ParserStateContentElement
{
    public ParserStateContentElement(params ParserStateTextFragment[] textFragments)
    {
        TextFragments = textFragments;
    }

    public IReadOnlyList<ParserStateTextFragment> TextFragments { get; }
}

/// <summary>
/// A run of text in one font size, with the box of each of its characters.
/// </summary>
public record ParserStateTextFragment(string Text, IReadOnlyList<Quadrilateral> CharacterPositions, double FontSize);
