using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evrinex.SigPlusExtLite.Tests
{
    /// <summary>
    /// Serves Files over http on 127.0.0.1, one request a connection, and notes every path
    /// asked for. A plain socket on one thread that ends on Dispose: Mono may crash when the
    /// tests unload while HttpListener's threads still wait.
    /// </summary>
    internal sealed class Server : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread serving;
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly string Url;

        public Server()
        {
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            serving = new Thread(Serve) { IsBackground = true };
            serving.Start();
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A PNG of one colour, to serve.
        /// </summary>
        public static byte[] Picture(Color color, int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            Answer(client);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Stop ends the wait for a connection.
            }
        }

        private void Answer(TcpClient client)
        {
            client.ReceiveTimeout = 5000;
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string path = reader.ReadLine().Split(' ')[1];
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            Requests.Enqueue(path);
            byte[] body;
            bool found = Files.TryGetValue(path, out body);
            body = body ?? new byte[0];
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            listener.Stop();
            serving.Join(5000);
        }
    }
}
