using System.IO;
using System.Net;

namespace UnderGradFlash
{
    /// <summary>
    /// The state of a licence request as it passes through its callbacks.
    /// </summary>
    public class RequestState
    {
        public HttpWebRequest Request;
        public Stream RequestStream;
        public HttpWebResponse Response;
        public byte[] data1;
        public byte[] data2;
        public string progress;
        public bool IsSuccess;
        public string ResponseString;
        public string FailureString;
    }
}
