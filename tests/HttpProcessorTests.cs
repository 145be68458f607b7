using System.Net;
using System.Net.Sockets;
using System.Text;
using MA.RemoteControl;
using Xunit;

namespace MA.Tests
{
    public class HttpProcessorTests
    {
        /// <summary>
        /// MyHttpServer needs the main window, so this server answers with what it was handed.
        /// </summary>
        class EchoServer : HttpServer
        {
            public EchoServer() : base(0) { }

            public override void handleGETRequest(HttpProcessor p)
            {
                // A URL containing "fail" makes the handler throw, so the catch in process is
                // reached.
                if (p.http_url.Contains("fail"))
                {
                    throw new FileNotFoundException("no such page");
                }
                p.writeSuccess("text/html");
                p.outputStream.WriteLine("GET " + p.http_url);
            }

            public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
            {
                p.writeSuccess("text/plain");
                p.outputStream.WriteLine("POST " + p.http_url + " " + inputData.ReadToEnd());
            }
        }

        /// <summary>
        /// MyHttpServer reads the password and the timer through the main window, which WPF
        /// keeps from loading here: those calls are skipped and the password stays "".
        /// </summary>
        class NoMainWindow : SynchronizationContext
        {
            /// <summary>
            /// Send does nothing, so the callbacks handed to it never run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { }
        }

        /// <summary>
        /// Sends the request to an HttpProcessor on a loopback connection, as HttpServer.listen
        /// hands it one, and returns what the client reads back.
        /// </summary>
        static string Exchange(string request, HttpServer server = null)
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TcpClient())
                {
                    // Connecting before AcceptTcpClient leaves the connection waiting in the
                    // backlog, so accepting on this same thread doesn't block.
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    var processor = new HttpProcessor(listener.AcceptTcpClient(), server ?? new EchoServer());
                    // process runs on its own thread because it blocks reading the request, which
                    // is written after this.
                    var thread = new Thread(processor.process);
                    thread.Start();

                    NetworkStream stream = client.GetStream();
                    byte[] bytes = Encoding.UTF8.GetBytes(request);
                    stream.Write(bytes, 0, bytes.Length);
                    // A hung processor fails the test after ten seconds instead of hanging it.
                    stream.ReadTimeout = 10000;
                    // ReadToEnd returns once process closes the socket.
                    string response = new StreamReader(stream).ReadToEnd();
                    // Joining ensures process, including any logging, has finished before the
                    // caller asserts.
                    Assert.True(thread.Join(10000));
                    return response;
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GetReachesTheHandlerWithTheUrlAsSent()
        {
            string response = Exchange("GET /api?action=getclock&password=1234 HTTP/1.1\r\nHost: localhost\r\n\r\n");

            Assert.Equal("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\n\r\nGET /api?action=getclock&password=1234\r\n", response);
        }

        [Fact]
        public void PostHandsItsBodyToTheHandler()
        {
            // "ação" is 4 characters but 6 UTF-8 bytes, so Content-Length counts bytes: 19
            // characters, 21 bytes in all.
            string body = "minutes=5&note=ação";
            // The lowercase header name checks the case-insensitive match.
            string response = Exchange("POST /api HTTP/1.1\r\nHost: localhost\r\ncontent-length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);

            Assert.StartsWith("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n", response);
            Assert.EndsWith("\r\n\r\nPOST /api minutes=5&note=ação\r\n", response);
        }

        [Fact]
        public void AHandlerErrorIsLoggedAndTheConnectionClosed()
        {
            MA.Misc.ErrorManager.CleanLog();

            // The handler threw before writing, so the client gets only the closed connection.
            Assert.Equal("", Exchange("GET /fail.css HTTP/1.1\r\n\r\n"));
            Assert.Contains("no such page", File.ReadAllText(ErrorManagerTests.LogFile));
        }

        static MyHttpServer RemoteControlServer()
        {
            MA.RemoteControl.RemoteControl.uiContext = new NoMainWindow();
            // The pages' files are looked up under RemoteControl/Html in the working folder.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(MyHttpServer).Assembly.Location));
            // The log is emptied so a test can check that nothing was logged.
            MA.Misc.ErrorManager.CleanLog();
            return new MyHttpServer(0);
        }

        [Fact]
        public void ThePostedBodyIsEchoedAsText()
        {
            // Content-Length 18 is "<b>bold</b>" (11 bytes) plus " & more" (7 bytes).
            string response = Exchange("POST /test HTTP/1.1\r\nContent-Length: 18\r\n\r\n<b>bold</b> & more", RemoteControlServer());

            Assert.Contains("postbody: <pre>&lt;b&gt;bold&lt;/b&gt; &amp; more</pre>", response);
        }

        [Fact]
        public void AnApiRequestWithoutItsActionOrWithANameTwiceIsAnswered()
        {
            MyHttpServer server = RemoteControlServer();

            // An empty password matches the "" left by NoMainWindow.
            Assert.Contains("Remote Control Password", Exchange("GET /api?password= HTTP/1.1\r\n\r\n", server));
            // With the password given twice, the answer is the headers alone, and nothing is
            // logged.
            Assert.Equal("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\n\r\n",
                Exchange("GET /api?action=startassigmenttimer&password=&password=x HTTP/1.1\r\n\r\n", server));
            Assert.Equal("", File.ReadAllText(ErrorManagerTests.LogFile));
        }

        [Fact]
        public void APageFileOpenElsewhereIsStillServed()
        {
            MyHttpServer server = RemoteControlServer();

            // FileShare.Read lets the server open the file for reading while this handle is held.
            using (File.Open("RemoteControl/Html/login.css", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                string response = Exchange("GET /login.css HTTP/1.1\r\n\r\n", server);

                Assert.Equal("HTTP/1.0 200 OK\r\nContent-Type: text/css\r\nConnection: close\r\n\r\n" + File.ReadAllText("RemoteControl/Html/login.css"), response);
            }
        }
    }
}
