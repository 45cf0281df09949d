using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using dorriRio;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class HttpClassTests
    {
        [Fact]
        public void HttpDownloadFileSavesUnderTempWithProgress()
        {
            byte[] body = new byte[3000];
            new Random(7).NextBytes(body);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string before = Environment.GetEnvironmentVariable("temp");
            Environment.SetEnvironmentVariable("temp", folder);
            try
            {
                long max = 0;
                ManualResetEventSlim reached = new ManualResetEventSlim();
                HttpClass http = new HttpClass();
                http.BarMax_Event += length => max = length;
                http.BarUpdate_Event += bytes => { if (bytes == (UInt64)body.Length) reached.Set(); };

                http.HttpDownloadFile("http://127.0.0.1:" + port + "/fw.bin", "fw.bin");

                Assert.Equal(body.Length, max);
                Assert.True(reached.Wait(10000));
                // The last progress event comes just before the file is closed.
                string file = folder + "\\" + "fw.bin";
                Stopwatch watch = Stopwatch.StartNew();
                while (!(File.Exists(file) && new FileInfo(file).Length == body.Length) && watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(20);
                }
                Assert.Equal(body, File.ReadAllBytes(file));
                File.Delete(file);
                Directory.Delete(folder);
            }
            finally
            {
                Environment.SetEnvironmentVariable("temp", before);
                server.Stop();
            }
        }
    }
}
