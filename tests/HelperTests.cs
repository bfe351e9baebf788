/*
 * Tests CloseApp against a fake server that answers once. Answer sets the http_proxy environment
 * variable to a loopback listener, so requests meant for the API host arrive there instead. The
 * fake server returns the request line and body it received. Asked waits for that capture, and
 * Errors reads the error-level events from a memory appender.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evmefen.Tests
{
    /// <summary>
    /// The program's API host is fixed in its code; each test answers it from a listener on
    /// 127.0.0.1 that the proxy setting points every request at.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty appender.
        /// </summary>
        private readonly MemoryAppender logged = new MemoryAppender();

        public HelperTests()
        {
            BasicConfigurator.Configure(logged);
        }

        /// <summary>Answers one request with the given status; returns its request line and body.</summary>
        private static Task<string> Answer(string status)
        {
            // Port 0 lets the system pick a free port, which is read back just below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    string requestLine = reader.ReadLine();
                    int length = 0;
                    string line;
                    // Headers end at the first blank line, or at a null if the stream closes.
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            // 15 is the length of "Content-Length:".
                            length = int.Parse(line.Substring(15).Trim());
                        }
                    }
                    var content = new char[length];
                    // Loops because Read may return fewer characters than requested.
                    for (int read = 0; read < length;)
                    {
                        read += reader.Read(content, read, length - read);
                    }
                    // Content-Length 0 and Connection: close let the client finish without waiting
                    // for a body.
                    byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                    // After one reply, later requests to this port are refused; the failure test
                    // depends on this.
                    listener.Stop();
                    // The request line and body are joined by the first '\n'; tests split on it.
                    return requestLine + "\n" + new string(content);
                }
            });
        }

        private static async Task<string> Asked(Task<string> request)
        {
            // The ten-second race fails the test instead of hanging if no request ever arrives.
            Assert.True(await Task.WhenAny(request, Task.Delay(10000)) == request, "the API was not called");
            return await request;
        }

        private LoggingEvent[] Errors()
        {
            return logged.GetEvents().Where(e => e.Level >= Level.Error).ToArray();
        }

        [Fact]
        public async Task CloseAppReportsTheListeningSessionToTheApi()
        {
            Task<string> request = Answer("200 OK");
            var starttime = new DateTime(2026, 12, 14, 9, 30, 15);

            new Helper().CloseApp(42.5, "EVMEFEN", starttime);

            string asked = await Asked(request);
            // The request line holds the full URI because the request went through a proxy.
            Assert.StartsWith("POST http://api.station.example/api/NowPlaying/PostListeningTime ", asked);
            JObject report = JObject.Parse(asked.Substring(asked.IndexOf('\n') + 1));
            Assert.Equal("EVMEFEN", (string)report["Station"]);
            Assert.Equal(42.5, (double)report["Seconds"]);
            Assert.Equal(starttime, (DateTime)report["StartTime"]);
            // A successful report logs nothing at Error level or above.
            Assert.Empty(Errors());
        }

        [Fact]
        public async Task CloseAppLogsAFailedReportInsteadOfThrowing()
        {
            Task<string> request = Answer("500 Internal Server Error");
            new Helper().CloseApp(10, "Stasie 2", DateTime.Now);
            await Asked(request);
            // The 500 status is logged once and does not throw.
            Assert.Single(Errors());

            // The listener has stopped, so the next report finds no one to take it.
            new Helper().CloseApp(10, "Stasie 2", DateTime.Now);
            // The refused connection raises an exception inside CloseApp, which is caught and
            // logged as the second error.
            Assert.Equal(2, Errors().Length);
        }
    }
}
