/*
 * Rules for page-number labels: filling the format, swapping corners on alternate pages and
 * finding the anchor point of a corner in points from the page's bottom-left corner.
 */
using System;
using System.Text;
using taldario.PDFCreator.Conversion.Settings.Enums;

namespace taldario.PDFCreator.Conversion.Processing.PdfProcessingInterface;

public class PageNumbersHelper
{
    private static readonly (int Value, string Numeral)[] RomanNumerals =
    [
        (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
        (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I")
    ];

    /// <summary>
    /// Example: "Page &lt;PageNumber&gt; of &lt;NumberOfPages&gt;" with 2 of 4 gives "Page 2 of 4", or
    /// "Page II of IV" with roman numerals.
    /// </summary>
    public string FormatPageNumber(string format, int number, int totalPages, bool useRomanNumerals)
    {
        var pageNumber = useRomanNumerals ? ToRoman(number) : number.ToString();
        var numberOfPages = useRomanNumerals ? ToRoman(totalPages) : totalPages.ToString();
        return format.Replace("<PageNumber>", pageNumber).Replace("<NumberOfPages>", numberOfPages);
    }

    /// <summary>
    /// Swaps left and right; centre positions stay.
    /// </summary>
    public PageNumberPosition Alternate(PageNumberPosition position)
    {
        return position switch
        {
            PageNumberPosition.TopLeft => PageNumberPosition.TopRight,
            PageNumberPosition.TopRight => PageNumberPosition.TopLeft,
            PageNumberPosition.BottomLeft => PageNumberPosition.BottomRight,
            PageNumberPosition.BottomRight => PageNumberPosition.BottomLeft,
            _ => position
        };
    }

    /// <summary>
    /// The offsets are measured inward from the corner's edges; a centre position ignores the
    /// horizontal offset and takes the middle of the page.
    /// </summary>
    public (float, float) CalculateUserOffset(float horizontalOffset, float verticalOffset, float pageHeight, float pageWidth, PageNumberPosition position)
    {
        var x = position switch
        {
            PageNumberPosition.TopLeft or PageNumberPosition.BottomLeft => horizontalOffset,
            PageNumberPosition.TopRight or PageNumberPosition.BottomRight => pageWidth - horizontalOffset,
            PageNumberPosition.TopCenter or PageNumberPosition.BottomCenter => pageWidth / 2,
            _ => throw new ArgumentOutOfRangeException(nameof(position), position, null)
        };
        var isTop = position is PageNumberPosition.TopLeft or PageNumberPosition.TopCenter or PageNumberPosition.TopRight;
        var y = isTop ? pageHeight - verticalOffset : verticalOffset;
        return (x, y);
    }

    private static string ToRoman(int number)
    {
        var roman = new StringBuilder();
        foreach (var (value, numeral) in RomanNumerals)
        {
            for (; number >= value; number -= value)
                roman.Append(numeral);
        }
        return roman.ToString();
    }
}
