/*
 * Stand-in for the commercial PdfTools.FourHeights.PdfToolbox SDK: the exception that it throws
 * when a document cannot meet its conformance. This stand-in claims no conformance level, so
 * nothing in it throws this.
 */
using System;

namespace PdfTools.FourHeights.PdfToolbox;

public class ConformanceException : Exception
{
    public ConformanceException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
