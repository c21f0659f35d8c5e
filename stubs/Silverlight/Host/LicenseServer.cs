// Stand-in for the licence server that LicenseCode names (http://licensing.example/...): it listens
// on 127.0.0.1 only and refuses every licence (answers FAILURE). The host, or a test, points the
// code's fixed address at it through WebRequest.DefaultWebProxy.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PluginHost
{
    public static class LicenseServer
    {
        static TcpListener listener;

        /// <summary>Starts the server once and makes it the proxy of every web request of this process.</summary>
        public static void Start()
        {
            if (listener != null)
                return;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port) { BypassProxyOnLocal = true };
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static void Serve()
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }

        static void Answer(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var length = 0;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        length = int.Parse(line.Substring(15).Trim());
                var body = new char[length];
                for (var read = 0; read < length; )
                {
                    var n = reader.Read(body, read, length - read);
                    if (n <= 0)
                        break;
                    read += n;
                }
                var answer = Encoding.UTF8.GetBytes("RESULT=FAILURE");
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(answer, 0, answer.Length);
            }
        }
    }
}
