/*
 * Exposes a read-only Uri as a proxy's default address.
 */
using System;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing;

public interface IWebProxyWrapper
{
    Uri DefaultAddress { get; }
}
