/*
 * Returns the proxy address that the system default proxy picks for one fixed web address.
 */
using System;
using System.Net.Http;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing
{
    public class DefaultIWebProxyWrapper : IWebProxyWrapper
    {
        public Uri DefaultAddress => HttpClient.DefaultProxy.GetProxy(new Uri("http://www.google.com/"));
    }
}
