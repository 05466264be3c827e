/*
 * Tests of finding user tokens in page text laid out as content elements.
 */
using System.Collections.Generic;
using System.Linq;
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;
using taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing.PdfParser.UserTokenParser;
using Xunit;

namespace Tests;

/// <summary>
/// Tokens sit between "[[[" and "]]]", with a colon between name and value.
/// </summary>
public class UserTokenParserTests
{
    /// <summary>
    /// An element with no fragments stands for non-text content, such as an image, between text
    /// elements.
    /// </summary>
    private static readonly ParserStateContentElement Image = new();

    [Fact]
    public void ParseTokens_FindsNamesAndValuesInOrder()
    {
        var tokens = Parse(Element(Fragment("Hello [[[Author:Jane Doe]]] and [[[Keywords:a, b]]]", 0)));

        // Tokens come back in the order they appear in the text.
        Assert.Equal(["Author=Jane Doe", "Keywords=a, b"], tokens.Select(t => t.Name + "=" + t.Value));
    }

    /// <summary>
    /// Cases: "split" and "DELETE" are accepted without a value, the latter read as "delete", while
    /// "other", an empty name and an empty value give no token; a backslash escapes "]" but is kept
    /// before any other character.
    /// </summary>
    [Theory]
    [InlineData("[[[split]]] [[[DELETE]]]", "split=,delete=")]
    [InlineData("[[[other]]] [[[:x]]] [[[Title:]]]", "")]
    [InlineData(@"[[[Title:a\]b]]] [[[Title:a\qb]]]", @"Title=a]b,Title=a\qb")]
    public void ParseTokens_FollowsTheTokenRules(string text, string expected)
    {
        var tokens = Parse(Element(Fragment(text, 0)));

        Assert.Equal(expected, string.Join(",", tokens.Select(t => t.Name + "=" + t.Value)));
    }

    [Fact]
    public void ParseTokens_ReadsATokenAcrossElementsAndFragments()
    {
        // The columns run on across fragments (0, 7, 11), so all characters lie on one line in 6
        // pt steps, and the image element in between does not break the token.
        var tokens = Parse(Element(Fragment("x [[[Ti", 0)), Image, Element(Fragment("tle:", 7), Fragment("Report]]]", 11)));

        var token = Assert.Single(tokens);
        Assert.Equal("Title=Report", token.Name + "=" + token.Value);
        // Each index pairs an element with a fragment: fragment 0 of element 0, then fragments 0
        // and 1 of element 2.
        Assert.Equal([new(0, 0), new(2, 0), new(2, 1)], token.AffectedFragmentIndexes);
    }

    [Fact]
    public void ParseTokens_SkipsATokenBrokenOntoANewLineAndSearchesOn()
    {
        var tokens = Parse(Element(Fragment("[[[Title:a", 0), Fragment("b]]]", 10, baseline: -7), Fragment(" [[[Subject:c]]]", 14, baseline: -7)));

        Assert.Equal("Subject=c", Assert.Single(tokens).Name + "=" + tokens[0].Value);
    }

    [Fact]
    public void ParseTokens_WithoutText_FindsNothing()
    {
        // No elements at all, and elements without text, both give an empty array.
        Assert.Empty(Parse());
        Assert.Empty(Parse(Image, Image));
    }

    private static ParsedToken[] Parse(params ParserStateContentElement[] elements) =>
        new UserTokenParser("[[[", "]]]").ParseTokens(elements.ToList());

    private static ParserStateContentElement Element(params ParserStateTextFragment[] fragments) => new(fragments);

    /// <summary>
    /// 12 pt characters, 6 pt apart, from the given character column on.
    /// </summary>
    private static ParserStateTextFragment Fragment(string text, int column, double baseline = 0)
    {
        // Each character gets a 6 x 12 box whose left edge is at 6 * (column + i); for example,
        // column 7 and i 0 give x from 42 to 48.
        var positions = text.Select((_, i) => 6.0 * (column + i))
            .Select(x => new Quadrilateral(new(x, baseline), new(x + 6, baseline), new(x + 6, baseline + 12), new(x, baseline + 12)));
        return new ParserStateTextFragment(text, positions.ToList(), 12);
    }
}
