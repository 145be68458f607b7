using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MA.RemoteControl
{
    /// <summary>
    /// Serves one connection: reads the request, hands it to the server's GET or POST handler
    /// and closes the connection.
    /// </summary>
    public class HttpProcessor
    {
        private TcpClient socket;
        private HttpServer srv;

        /// <summary>
        /// The URL as sent, path and query, such as /api?action=getclock&amp;password=1234.
        /// </summary>
        public string http_url;
        public StreamWriter outputStream;

        public HttpProcessor(TcpClient s, HttpServer srv)
        {
            this.socket = s;
            this.srv = srv;
        }

        public void process()
        {
            try
            {
                NetworkStream stream = socket.GetStream();
                // HTTP lines end in CRLF whatever the platform's own newline is.
                outputStream = new StreamWriter(new BufferedStream(stream)) { NewLine = "\r\n" };

                // Request line: METHOD URL VERSION
                string[] request = ReadLine(stream).Split(' ');
                // A request line without a space leaves no request[1]; the exception is caught and
                // logged, and the connection is closed.
                string method = request[0].ToUpperInvariant();
                http_url = request[1];

                int contentLength = 0;
                string header;
                // Headers end at the blank line. ReadLine also returns "" at the end of the
                // stream, so a dropped connection ends the loop.
                while ((header = ReadLine(stream)) != "")
                {
                    int separator = header.IndexOf(':');
                    if (separator > 0 && header.Substring(0, separator).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        // The header name is matched in any case. A later Content-Length replaces
                        // an earlier one, and a non-numeric value throws and is logged.
                        contentLength = int.Parse(header.Substring(separator + 1).Trim());
                    }
                }

                if (method == "GET")
                {
                    srv.handleGETRequest(this);
                }
                else if (method == "POST")
                {
                    // A POST without Content-Length reaches the handler with an empty body.
                    byte[] body = new byte[contentLength];
                    int read = 0;
                    while (read < contentLength)
                    {
                        int n = stream.Read(body, read, contentLength - read);
                        // Zero means the client closed early; the handler gets the bytes read so
                        // far.
                        if (n == 0)
                        {
                            break;
                        }
                        read += n;
                    }
                    srv.handlePOSTRequest(this, new StreamReader(new MemoryStream(body, 0, read)));
                }
                // The buffered writer holds the whole response until this flush, which must come
                // before the socket closes.
                outputStream.Flush();
            }
            catch (Exception e)
            {
                new Misc.ErrorManager(1, e.StackTrace, e.Message);
            }
            finally
            {
                // The socket is closed also after an error, so the client sees the end of the
                // stream rather than waiting.
                socket.Close();
            }
        }

        /// <summary>
        /// Reads one header line byte by byte, so that a POST body stays in the stream.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int next;
            // Each byte becomes one char, so header bytes above 127 are not decoded as UTF-8.
            while ((next = stream.ReadByte()) != -1 && next != '\n')
            {
                if (next != '\r')
                {
                    line.Append((char)next);
                }
            }
            return line.ToString();
        }

        /// <summary>
        /// HTTP/1.0 with Connection: close and no Content-Length: the client reads the body until
        /// the connection closes.
        /// </summary>
        public void writeSuccess(string content_type)
        {
            outputStream.WriteLine("HTTP/1.0 200 OK");
            outputStream.WriteLine("Content-Type: " + content_type);
            outputStream.WriteLine("Connection: close");
            outputStream.WriteLine("");
        }
    }
}
