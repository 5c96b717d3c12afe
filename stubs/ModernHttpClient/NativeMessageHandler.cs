// Stand-in for ModernHttpClient (not served by any registry): the phone's native HTTP handler. On
// the host the managed HttpClientHandler does the same work.
using System.Net.Http;

namespace ModernHttpClient
{
    /// <summary>
    /// HTTP message handler that uses the platform's own network stack.
    /// </summary>
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
