/*
 * Stand-in for the geometry types of the commercial PdfTools.FourHeights.PdfToolbox SDK.
 * Coordinates are PDF points from the page's bottom-left corner.
 */
namespace PdfTools.FourHeights.PdfToolbox.Geometry.Real;

public record struct Point(double X, double Y);

/// <summary>
/// The four corners of a character's box on the page.
/// </summary>
public record struct Quadrilateral(Point BottomLeft, Point BottomRight, Point TopRight, Point TopLeft);

/// <summary>
/// A value type, so changing a copy of Identity never changes Identity. This stand-in only
/// translates.
/// </summary>
public struct AffineTransform
{
    public static AffineTransform Identity => new();

    internal double OffsetX { get; private set; }
    internal double OffsetY { get; private set; }

    public void Translate(double x, double y)
    {
        OffsetX += x;
        OffsetY += y;
    }
}
