/*
 * Runs a small HTTP remote control for the desktop timer window. RemoteControl.Start captures the
 * calling thread's SynchronizationContext and runs HttpServer.listen on a new thread. listen
 * accepts TCP clients and hands each one to an HttpProcessor on its own thread, and that processor
 * calls back into handleGETRequest or handlePOSTRequest. The GET handler tests the URL against a
 * series of independent checks: password-guarded /api actions, generated HTML pages, and static
 * files from the RemoteControl/Html folder. It falls back to a login page when no check wrote a
 * response. Every read or change of window state goes through uiContext.Send, so Start has to run
 * on the UI thread before any request arrives.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace MA.RemoteControl
{
    /// <summary>
    /// Base for a TCP-based HTTP server: subclasses supply the GET and POST handlers that each
    /// connection's HttpProcessor calls back into.
    /// </summary>
    abstract public class HttpServer
    {
        /// <summary>
        /// TCP port given to the listener when listen runs; set once by the constructor.
        /// </summary>
        protected int port;

        /// <summary>
        /// Static, so every HttpServer instance shares it; each call to listen replaces it with a
        /// new listener.
        /// </summary>
        public static TcpListener _listener;
        /// <summary>
        /// Static and reassigned for every accepted connection, so it refers only to the most
        /// recently started connection thread.
        /// </summary>
        public static Thread thread;

        public HttpServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// The accept loop in listen keeps running while this stays true; it is private and nothing
        /// in this class assigns it again.
        /// </summary>
        bool is_active = true;

        /// <summary>
        /// Blocks the calling thread for as long as the accept loop runs, which is why
        /// RemoteControl.Start gives it its own thread. Binding to IPAddress.Any listens on every
        /// local interface, so other machines can reach the server where the network allows it.
        /// </summary>
        public void listen()
        {
            _listener = new TcpListener(IPAddress.Any, port);

            try
            {
                // Start throws SocketException when the port cannot be bound, for example when
                // another program already holds it.
                _listener.Start();
            }catch(SocketException e)
            {
                // The exception's trace and message go to ErrorManager; this runs on the listener
                // thread, so the caller of RemoteControl.Start is not told through its return
                // value.
                new Misc.ErrorManager(1, e.StackTrace, e.Message);
                // Returning ends the listener thread without serving anything.
                return;
            }
            
            // AcceptTcpClient blocks until a client connects; the processor gets this server so
            // that its process method can call the overridden handlers.
            while (is_active)
            {
                //Run each connection in a seperate thread, so they won't block each other
                HttpProcessor processor = new HttpProcessor(_listener.AcceptTcpClient(), this);
                // listen does not wait for processor.process, so handlers for several clients can
                // run at once; they all reach the window through the one shared uiContext.
                thread = new Thread(new ThreadStart(processor.process));
                thread.Start();
                // Pauses one millisecond before accepting the next client.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Called for GET requests; p supplies http_url and the outputStream writer the response
        /// goes to.
        /// </summary>
        public abstract void handleGETRequest(HttpProcessor p);
        /// <summary>
        /// inputData supplies the request body.
        /// </summary>
        public abstract void handlePOSTRequest(HttpProcessor p, StreamReader inputData);
    }
    /// <summary>
    /// Concrete remote-control server: GET serves the API, the generated pages and the static
    /// files, and POST echoes the request body.
    /// </summary>
    public class MyHttpServer : HttpServer
    {

        /// <summary>
        /// Only stores the port; nothing is served until listen runs.
        /// </summary>
        public MyHttpServer(int port)
            : base(port)
        {
        }
        /// <summary>
        /// Opens a static file under RemoteControl/Html, resolved against the process's current
        /// directory, and returns a read-only stream the caller must dispose. A URL that resolves
        /// outside the folder throws FileNotFoundException. For example, "/../secret.css" resolves
        /// to RemoteControl/secret.css and is rejected. File.Open also throws when the file does
        /// not exist.
        /// </summary>
        private static FileStream OpenWebFile(string url)
        {
            // GetFullPath keeps the trailing separator, so the prefix test below cannot accept a
            // sibling folder such as "Html2".
            string baseDir = Path.GetFullPath("RemoteControl/Html/");
            // The URL is appended exactly as received, query included, and GetFullPath resolves
            // any ".." segments in it.
            string fullPath = Path.GetFullPath("RemoteControl/Html/" + url);
            // The comparison ignores case, matching how the folder path was built on the same
            // machine.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new FileNotFoundException("File not found.", url);
            return File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Builds a name-to-values lookup from each "?name=value" or "&amp;name=value" pair and
        /// percent-decodes both sides with Uri.UnescapeDataString, which leaves '+' as '+'. A pair
        /// needs '=' to match, and its value stops at '&amp;', '=' or '#'. Example:
        /// "/api?action=getclock&amp;password=a%20b" gives action → "getclock" and password → "a
        /// b". "password=" gives the empty string. Callers parse the URL again for every lookup.
        /// </summary>
        static ILookup<string, string> GetParams(string uri)
        {
            // Example: [AnyPageUrl]?and=two&params=here. A missing name has no value, and a
            // repeated one has each of its values.
            return Regex.Matches(uri, "[\\?&](([^&=]+)=([^&=#]*))", RegexOptions.Compiled)
                  .Cast<Match>()
                  .ToLookup(m => Uri.UnescapeDataString(m.Groups[2].Value), m => Uri.UnescapeDataString(m.Groups[3].Value));
        }

        /// <summary>
        /// Runs on the connection thread. Each route is a separate if rather than an else-if, and
        /// every branch that writes a response sets isWebFileRequest. When none did, because of an
        /// unknown URL, an unknown action, or a wrong or missing password, the login page is sent.
        /// Example: "/api?action=getclock&amp;password=wrong" fails the password test, writes
        /// nothing in the api block, and gets the login page.
        /// </summary>
        public override void handleGETRequest(HttpProcessor p)
        {
            // Set by each branch that writes a response; decides at the end whether the login page
            // is sent.
            bool isWebFileRequest = false;

            // The setting is read on every request, so a changed password applies from the next
            // request on.
            string AccessPassword = "";
            // Window objects belong to the UI thread, so the read is marshalled there. Send waits
            // for the delegate, so AccessPassword is filled in before the comparisons below.
            RemoteControl.uiContext.Send(x => AccessPassword = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("RemoteControlPassword"), null);
            // The pages put the password into links and api calls as a URL query value.
            string EncodedPassword = Uri.EscapeDataString(AccessPassword);


            // Actions URL

            //http://localhost:1914/api

            if (p.http_url.Equals("/api"))
            {
                // Exact match only: any "/api?..." URL skips this help page and goes to the action
                // checks below. This page needs no password.
                p.writeSuccess("text/html");
                p.outputStream.WriteLine("<!DOCTYPE html><html><head><meta charset=\"utf -8\">"
                        + "<title>MA - Dev API</title><style type=\"text /css\"></style></head><body style=\"font -family: Cambria, 'Hoefler Text', 'Liberation Serif', Times, 'Times New Roman', serif\"><h1>MA - Dev API</"
                        + "h1><div>This API allows to send/receive variables and call events. All requests must be made in HTTP GET into the port 1914 (default; can be changed on the .config file). "
                        + "If the password is empty on MA Configurations, you still need to add \" &password= \". "
                        + "You can access from a remote device as longer as you add exceptions to your OS firewall or router.</div><br><div>Syntax: <b>http://LOCAL_IP:MA_REMOTE_PORT/api?action=ACTION&[ADDITIONAL_PARAMETERS]&password=REMOTE_PASSWORD</b></div><br><div>Example: <b>http://localhost:1914/api?action="
                        + "getassigment&password=1234</b></div><br><br><div>List of available actions</"
                        + "div><table width=\"700\" border=\"1\"><tbody><tr><th scope=\"col\">url</th><th scope=\"col\">action</th><th scope=\"col\">parameters</th></tr><tr><td>/api</td>"
                        + "<td>\"getclock\": Get the application main clock. Returns: Text (hh:mm:ss)</td><td>&nbsp;</td></tr><tr><td>/api</td><td>\"getassigment\": Get remaining and eleapsed time of the assigment. Returns: Text (mm:ss)</td>"
                        + "   <td>&nbsp;</td>"
                        + "  </tr>"
                        + "  <tr>"
                        + "    <td>/api</td>"
                        + "    <td>\"getassigmentcolor\": Get the color of the assigment time font (based on the remaining time). Returns: Hex (#XXXXXX)</td>"
                        + "    <td>&nbsp;</td>"
                        + "  </tr>"
                        + "  <tr>"
                        + "    <td>/api</td>"
                        + "    <td>\"getassigmentcolorinverted\": Get the color of the assigment time font (based on the remaining time) (black is white and white is black). Returns: Hex (#XXXXXX)</td>"
                        + "    <td>&nbsp;</td>"
                        + "  </tr>"
                        + "  <tr>"
                        + "    <td>/api</td>"
                        + "     <td>\"getflashcolor\": Check if the background should blink (red or black). Returns: Hex (#XXXXXX)</td>"
                        + "     <td>&nbsp;</td>"
                        + "   </tr>"
                        + "   <tr>"
                        + "    <td>/api</td>"
                        + "    <td>\"getassigmenttimes\": Get a list of the available Times for this meeting. Returns: list in one of the formats</td>"
                        + "    <td>\"format\": <li>xml</li><li>html</li></td>"
                        + "  </tr>"
                        + "  <tr>"
                        + "    <td>/api</td>"
                        + "    <td>\"setassigmenttime\": Set assigment time.</td>"
                        + "    <td>\"minutes\": <li>int XX</li></td>"
                        + "  </tr>"
                        + "   <tr>"
                        + "<td>/api</td>"
                        + "<td>\"startassigmenttimer\": Start assigment timer.</td>"
                        + "<td></td>"
                        + "</tr>"
                        + "<tr>"
                        + "<td>/api</td>"
                        + "<td>\"stopassigmenttimer\": Stop assigment timer.</td>"
                        + "<td></td>"
                        + "</tr>"
                        + "</tbody></table></body></html>"
                    );
                // Marks the help page as answered so the login page is not appended.
                isWebFileRequest = true;
            }
            //checking if action is called
            if (p.http_url.Contains("/api?"))
            {
                // The action name and the password must both match as exact, case-sensitive
                // strings after decoding. With an empty stored password the request still needs
                // "password=", so that the parsed value is "" rather than the null FirstOrDefault
                // returns for an absent name.
                if (GetParams(p.http_url)["action"].FirstOrDefault() == "getclock")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        // The header goes out from this thread first; the body follows it because
                        // Send does not return until the UI-thread write has finished.
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x =>
                        {
                            // Replies with the clock label's current content as one line of text.
                            p.outputStream.WriteLine(MainWindow.GetMainWindowReference().TimerMonitor.clock.Content.ToString());
                        }, null);
                        isWebFileRequest = true;
                    }
                }
                // Same pattern for the assignment countdown label.
                if (GetParams(p.http_url)["action"].FirstOrDefault() == "getassigment")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x => 
                        {
                            // Sends the countdown text exactly as the label displays it.
                            p.outputStream.WriteLine(MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerLabel.Content.ToString());
                        }, null);
                        isWebFileRequest = true;
                    }
                }

                // Same foreground read as getassigmentcolor, except that black is swapped.
                if (GetParams(p.http_url)["action"].FirstOrDefault() == "getassigmentcolorinverted")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x =>
                        {
                            // A solid brush's string form is "#AARRGGBB"; it is parsed back into a
                            // Color and the alpha is dropped to build "#RRGGBB". For example,
                            // "#FFFF0000" becomes "#FF0000".
                            Color c = (Color)ColorConverter.ConvertFromString(MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerLabel.Foreground.ToString());
                            String rgbvalues = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
                            // Only pure black changes, to white; every other colour, white
                            // included, goes back unchanged. The video page draws this colour on a
                            // black or red background, where black text would not show.
                            if (rgbvalues == "#000000")
                            {
                                rgbvalues = "#FFFFFF";
                            }
                            p.outputStream.WriteLine(rgbvalues);
                        }, null);
                        isWebFileRequest = true;
                    }
                }
                // The timer page applies this reply, the label's foreground as "#RRGGBB", to its
                // own time display.
                if (GetParams(p.http_url)["action"].FirstOrDefault() == "getassigmentcolor")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x =>
                        {
                            Color c = (Color)ColorConverter.ConvertFromString(MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerLabel.Foreground.ToString());
                            // Same "#AARRGGBB" to "#RRGGBB" conversion as above, without the black
                            // swap.
                            String rgbvalues = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
                            
                            p.outputStream.WriteLine(rgbvalues);
                        }, null);
                        isWebFileRequest = true;
                    }
                }

                if (GetParams(p.http_url)["action"].FirstOrDefault() == "getflashcolor")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x =>
                        {
                            // Red while the alert element is visible, black otherwise. The video
                            // page uses the reply as its background colour and polls it every 500
                            // ms, so the page background follows the alert's visibility.
                            if(MainWindow.GetMainWindowReference().TimerMonitor.alert.Visibility == Visibility.Visible)
                            {
                                p.outputStream.WriteLine("#FF0000");
                            }
                            else
                            {
                                p.outputStream.WriteLine("#000000");
                            }
                        }, null);
                        isWebFileRequest = true;
                    }
                }

                if (GetParams(p.http_url)["action"].FirstOrDefault() == "getassigmenttimes")
                {
                    // format must be "html" or "xml". Any other value, or none, writes nothing and
                    // so ends in the login page. A request can match only one of the two blocks,
                    // because each test reads the first format value.
                    if (GetParams(p.http_url)["format"].FirstOrDefault() == "html")
                    {
                        if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                        {
                            p.writeSuccess("text/html");
                            RemoteControl.uiContext.Send(x =>
                            {
                                // Writes one <option> per preset with its minutes as an attribute;
                                // the timer page reads that same attribute back when sending
                                // setassigmenttime.
                                foreach (var v in MainWindow.GetMainWindowReference().StageA.TimerContainer.presets)
                                    p.outputStream.WriteLine("<option minutes=\"" + v.Minutes + "\">" + v.Name + "</option>");
                            }, null);
                            isWebFileRequest = true;
                        }
                    }

                    if (GetParams(p.http_url)["format"].FirstOrDefault() == "xml")
                    {
                        if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                        {
                            // The XML variant still uses the text/html content type. It wraps the
                            // same <option> lines in a <presets> root after an XML declaration.
                            p.writeSuccess("text/html");
                            RemoteControl.uiContext.Send(x =>
                            {
                                p.outputStream.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                p.outputStream.WriteLine("<presets>");
                                foreach (var v in MainWindow.GetMainWindowReference().StageA.TimerContainer.presets)
                                    p.outputStream.WriteLine("<option minutes=\"" + v.Minutes + "\">" + v.Name + "</option>");
                                p.outputStream.WriteLine("</presets>");
                            }, null);
                            isWebFileRequest = true;
                        }
                    }
                }

                if (GetParams(p.http_url)["action"].FirstOrDefault() == "setassigmenttime")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        // The response body stays empty; the only effect is the call to
                        // ChangeTimeAPI.
                        p.writeSuccess("text/html");

                        RemoteControl.uiContext.Send(x =>
                        {
                            // Passes the raw "minutes" text, which is null when the parameter is
                            // absent. For example, "&minutes=5" passes "5".
                            MainWindow.GetMainWindowReference().StageA.TimerContainer.ChangeTimeAPI(GetParams(p.http_url)["minutes"].FirstOrDefault());
                        }, null);
                        isWebFileRequest = true;
                    }
                }
                if (GetParams(p.http_url)["action"].FirstOrDefault() == "startassigmenttimer")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x =>
                        {
                            // The click handler runs only while the window's Start button is
                            // enabled, so the request does nothing when the button is disabled. It
                            // is called with null for both the sender and the event args.
                            if(MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerStartButton.IsEnabled)
                            {
                                MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerStartButton_Click(null, null);
                            }
                        }, null);
                        isWebFileRequest = true;
                    }
                }

                if (GetParams(p.http_url)["action"].FirstOrDefault() == "stopassigmenttimer")
                {
                    if (GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
                    {
                        p.writeSuccess("text/html");
                        RemoteControl.uiContext.Send(x =>
                        {
                            // Mirrors the start action, using the Stop button's enabled state and
                            // click handler.
                            if (MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerStopButton.IsEnabled)
                            {
                                MainWindow.GetMainWindowReference().StageA.TimerContainer.AssigmentTimerStopButton_Click(null, null);
                            }
                        }, null);
                        isWebFileRequest = true;
                    }
                }



            }

            //http://localhost:1914/video
            if (p.http_url.StartsWith("/video?") && GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
            {
                // Needs the "/video?" prefix and a matching password anywhere in the query. The
                // page's scripts poll the assignment time, its inverted colour and the flash
                // colour every 500 ms, and the clock every 1000 ms. Their relative "api?..." URLs
                // resolve to /api because the page sits at /video. The percent-encoded password
                // decodes back to the stored value in GetParams. Icons and jQuery use "../" paths
                // that are served by the static-file branches below.
                p.writeSuccess("text/html");
                p.outputStream.WriteLine("<!DOCTYPE html>\n"
                    + "<html>\n"
                    + "<head>\n"
                    + "<title>Video Monitor</title>\n"
                    + "<link rel=\"apple-touch-icon\" sizes=\"57x57\" href=\"../icon/vm/apple-icon-57x57.png\" />\n"
                    + "<link rel=\"apple-touch-icon\" sizes=\"72x72\" href=\"../icon/vm/apple-icon-72x72.png\" />\n"
                    + "<link rel=\"apple-touch-icon\" sizes=\"114x114\" href=\"../icon/vm/apple-icon-114x114.png\" />\n"
                    + "<link rel=\"apple-touch-icon\" sizes=\"144x144\" href=\"../icon/vm/apple-icon-144x144.png\" />\n"
                    + "<meta name=\"apple-mobile-web-app-capable\" content=\"yes\">\n"
                    + "<meta name=\"apple-mobile-web-app-status-bar-style\" content=\"black\">\n"
                    + "<link rel=\"icon\" href=\"../icon/vm/favicon.ico\" type=\"image/x-icon\">\n"
                    + "<link rel=\"shortcut icon\" href=\"../icon/vm/favicon.ico\" type=\"image/x-icon\">\n"
                    + "<script src=\"../jquery.min.js\" type=\"text/javascript\"></script>\n"
                    + "<script type=\"text/javascript\">\n"
                    + "    $(function() {\n"
                    + "        getassigment(); \n"
                    + "        getclock();\n"
                    + "    }); \n"
                    + "    function getclock() {\n"
                    + "        $('h1#clock').load('api?action=getclock&password=" + EncodedPassword + "');\n"
                    + "        setTimeout(\"getclock()\",1000);\n"
                    + "    }\n"
                    + "    function getassigment() {\n"
                    + "        $('h1#assigment').load('api?action=getassigment&password=" + EncodedPassword + "');\n"
                    + "        $.get('api?action=getassigmentcolorinverted&password=" + EncodedPassword + "', function( my_var ) {\n"
                    + "           $('h1#assigment').css('color',my_var)\n"
                    + "        }, 'html');\n"
                    + "        $.get('api?action=getflashcolor&password=" + EncodedPassword + "', function( my_var ) {\n"
                    + "            $('body').css('background-color',my_var)\n"
                    + "        }, 'html');\n"
                    + "        setTimeout(\"getassigment()\",500);\n"
                    + "    }\n"
                    + "</script>\n"
                    + "<style type=\"text/css\">\n"
                    + "body {\n"
                    + "margin: 0px;\n"
                    + "}\n"
                    + ".outer {\n"
                    + "    display: table;\n"
                    + "    position: absolute;\n"
                    + "    height: 100%;\n"
                    + "    width: 100%;\n"
                    + "}\n"
                    + ".middle {\n"
                    + "    display: table-cell;\n"
                    + "    vertical-align: middle;\n"
                    + "}\n"
                    + ".inner {\n"
                    + "    color: #FFFFFF;\n"
                    + "    margin-left: auto;\n"
                    + "    margin-right: auto;\n"
                    + "    font-family: \"Arial\";\n"
                    + "}\n"
                    + "</style>\n"
                    + "</head>\n"
                    + "<body bgcolor=\"#000000\">\n"
                    + "<center>\n"
                    + "<div class=\"outer\">\n"
                    + "<div class=\"middle\">\n"
                    + "<div class=\"inner\">\n"
                    + "<h1 id=\"assigment\" style=\"font-size:25vw;padding:0px;margin:0px;color:#FFFFFF\">00:00</h1>\n"
                    + "<h1 id=\"clock\" style=\"font-size:25vw;padding:0px;margin:0px;color:#AAAAAA\">00:00</h1>\n"
                    + "</div>\n"
                    + "</div>\n"
                    + "</div>\n"
                    + "</center>\n"
                    + "</body>\n"
                    + "</html>");
                // Marks the page as answered so the login page is not appended.
                isWebFileRequest = true;
            }

            //http://localhost:1914/timer
            if (p.http_url.StartsWith("/timer?") && GetParams(p.http_url)["password"].FirstOrDefault() == AccessPassword)
            {
                // The timer page is written in three parts: the head and the opening of the
                // select, then the preset options read on the UI thread, then the rest of the
                // page.
                p.writeSuccess("text/html");
                // start_timer first sends setassigmenttime with the selected preset's minutes,
                // then startassigmenttimer, as two separate requests. The server does not read the
                // extra "time" value for those actions. The Stop button is shown when the
                // displayed time changes and hidden after more than 8 unchanged polls, about 4
                // seconds at 500 ms. The bell plays on each poll while "00:00" is shown.
                p.outputStream.WriteLine("<!DOCTYPE html>"
            + "<html>"
            + "<head>"
            + "<title>Remote Control</title>"
            + "<link rel=\"apple-touch-icon\" sizes=\"57x57\" href=\"../icon/rc/apple-icon-57x57.png\" />"
            + "<link rel=\"apple-touch-icon\" sizes=\"72x72\" href=\"../icon/rc/apple-icon-72x72.png\" />"
            + "<link rel=\"apple-touch-icon\" sizes=\"114x114\" href=\"../icon/rc/apple-icon-114x114.png\" />"
            + "<link rel=\"apple-touch-icon\" sizes=\"144x144\" href=\"../icon/rc/apple-icon-144x144.png\" />"
            + "<meta name=\"apple-mobile-web-app-capable\" content=\"yes\">"
            + "<meta name=\"apple-mobile-web-app-status-bar-style\" content=\"black\">"
            + "<link rel=\"icon\" href=\"../icon/rc/favicon.ico\" type=\"image/x-icon\">"
            + "<link rel=\"shortcut icon\" href=\"../icon/rc/favicon.ico\" type=\"image/x-icon\">"
            + "<script src=\"../jquery.min.js\"></script>"
            + "<script type=\"text/javascript\">"
            + "   lastvalue=\"\" ;\n"
            + "   ticks=0 ;\n"
            + "function changeminutes(){var time = document.getElementById(\"select\").options[document.getElementById(\"select\").selectedIndex].getAttribute('minutes') ;var dataString = \"minutes=\" + time + \"&action=setassigmenttime&password=" + EncodedPassword + "\";$.ajax({type: \"GET\",url: \"api\",data: dataString,cache: false,success: function(html) {}});return false;}"
            + "function start_timer(){changeminutes();document.getElementById(\"stop\").style.visibility = \"visible\";var time = document.getElementById(\"select\").options[document.getElementById(\"select\").selectedIndex].getAttribute('minutes') ;var dataString = \"time=\" + time + \"&action=startassigmenttimer&password=" + EncodedPassword + "\";$.ajax({type: \"GET\",url: \"api\",data: dataString,cache: false,success: function(html) {}});return false;}"
            + "function stop_timer(){document.getElementById(\"stop\").style.visibility = \"hidden\";var time = document.getElementById(\"select\").options[document.getElementById(\"select\").selectedIndex].getAttribute('minutes') ;var dataString = \"time=\" + time + \"&action=stopassigmenttimer&password=" + EncodedPassword + "\";$.ajax({type: \"GET\",url: \"api\",data: dataString,cache: false,success: function(html) {}});return false;}"
            + "    $(function() {\n"
            + "        getassigment(); \n"
            + "    }); \n"
            + "    function getassigment() {\n"
            + "        $('h1#assigment').load('api?action=getassigment&password=" + EncodedPassword + "');\n"
            + "        $.get('api?action=getassigmentcolor&password=" + EncodedPassword + "', function( my_var ) {\n"
            + "           $('h1#assigment').css('color',my_var)\n"
            + "        }, 'html');\n"
            + "        if(document.getElementById(\"assigment\").innerText==\"00:00\"){document.getElementById(\"bell\").play();};\n"
            + "       if (lastvalue != \"\" && lastvalue != \"00:00\")\n"
            + "       {\n"
            + "            if(document.getElementById(\"assigment\").innerText!=lastvalue){document.getElementById(\"stop\").style.visibility = \"visible\"; ticks = 1}else{ticks = ticks+1;if(ticks>8){document.getElementById(\"stop\").style.visibility = \"hidden\";} };\n"
            + "       };\n"
            + "        lastvalue = document.getElementById(\"assigment\").innerText\n"
            + "        setTimeout(\"getassigment()\",500);\n"
            + "    }\n"
            + "</script>\n"
            + "<link rel=\"stylesheet\" href=\"../boilerplate.css\">\n"
            + "<link rel=\"stylesheet\" href=\"../time.css\">\n"
            + "<meta charset=\"utf-8\">\n"
            + "<meta name=\"viewport\" content=\"initial-scale = 1.0,maximum-scale = 1.0\">\n"
            + "</head>\n"
            + "<body>\n"
            + "<audio id=\"bell\">"
            + "<source src=\"../bell.ogg\" type=\"audio/ogg\">"
            + "<source src=\"../bell.mp3\" type=\"audio/mpeg\">"
            + "Your browser does not support the audio element."
            + "</audio>"
            + "<div id=\"primaryContainer\" class=\"primaryContainer clearfix\">\n"
            + "<div id=\"box\" class=\"clearfix\">\n"
            + "<p id=\"text\">\n"
            + "Time Control\n"
            + "</p>\n"
            + "<div id=\"box1\" class=\"clearfix\">\n"
            + "<label id=\"formgroup\">\n"
            + "<p id=\"text10\">\n"
            + "<br>\n"
            + "</p>\n"
            + "<select style=\"font-size:2.7em;height:100px;\" id=\"select\" type=\"select\">\n"
            );
                // Preset names and minutes come from the window, so they are read inside Send,
                // between the two static parts of the page.
                RemoteControl.uiContext.Send(x =>
                {
                    foreach (var v in MainWindow.GetMainWindowReference().StageA.TimerContainer.presets)
                p.outputStream.WriteLine("<option minutes=\"" + v.Minutes + "\">" + v.Name + "</option>");
                }, null);
                p.outputStream.WriteLine("</select>\n"
            + "</label>\n"
            + "<h1 style=\"font-size: 8em;margin: 0;text-align: center;font-weight: normal;\" id=\"assigment\">00:00</h1>\n"
            + "<div id=\"start\" class=\"clearfix\" onclick=\"start_timer();\">\n"
            + "<p id=\"text2\">\n"
            + "Start\n"
            + "</p>\n"
            + "</div>\n"
            + "<div id=\"stop\" class=\"clearfix\" onclick=\"stop_timer();\">\n"
            + "<p id=\"text3\">\n"
            + "Stop\n"
            + "</p>\n"
            + "</div>\n"
            + "</div>\n"
            + "</div>\n"
            + "</div>\n"
            + "</body>\n"
            + "</html>"
            );
                isWebFileRequest = true;
            }


            //http://localhost:1914/menu
            if (p.http_url.StartsWith("/menu?password=") && WebUtility.UrlDecode(p.http_url.Substring("/menu?password=".Length)) == AccessPassword)
            {
                // Everything after "/menu?password=" must decode to the password, so an extra
                // query parameter makes the check fail. WebUtility.UrlDecode turns '+' into a
                // space, which is how the login form encodes spaces. For example, the password "a
                // b" arrives as "a+b" and still matches.
                p.writeSuccess("text/html");
                p.outputStream.WriteLine("<!DOCTYPE html>");
                p.outputStream.WriteLine("<html>");
                p.outputStream.WriteLine("<head>");
                p.outputStream.WriteLine("<title>Remote Control</title>");
                p.outputStream.WriteLine("<link rel=\"stylesheet\" href=\"boilerplate.css\">");
                p.outputStream.WriteLine("<link rel=\"stylesheet\" href=\"index.css\">");
                p.outputStream.WriteLine("<meta charset=\"utf-8\">");
                p.outputStream.WriteLine("<meta name=\"viewport\" content=\"initial-scale=1.0,maximum-scale=1.0\">");
                p.outputStream.WriteLine("</head>");
                p.outputStream.WriteLine("<body>");
                p.outputStream.WriteLine("<div id=\"primaryContainer\" class=\"primaryContainer clearfix\">");
                p.outputStream.WriteLine("<p id=\"text\">");
                p.outputStream.WriteLine("Remote Functions");
                p.outputStream.WriteLine("</p>");
                p.outputStream.WriteLine("<div id=\"box\" class=\"clearfix\">");
                // Relative to /menu, this link resolves to /video?password=..., carrying the
                // encoded password that the video check reads through GetParams.
                p.outputStream.WriteLine("<a id=\"box2\" href=\"video?password=" + EncodedPassword + "\" class=\"clearfix\">");
                p.outputStream.WriteLine("<img id=\"image1\" src=\"img/business116.png\" class=\"image\" />");
                p.outputStream.WriteLine("<p id=\"text2\">");
                p.outputStream.WriteLine("Video Monitor");
                p.outputStream.WriteLine("</p>");
                p.outputStream.WriteLine("</a>");
                // Same for the timer page, which repeats the password inside its own scripts.
                p.outputStream.WriteLine("<a id=\"box3\" href=\"timer?password=" + EncodedPassword + "\" class=\"clearfix\">");
                p.outputStream.WriteLine("<img id=\"image2\" src=\"img/circularclock3.png\" class=\"image\" />");
                p.outputStream.WriteLine("<p id=\"text3\">");
                p.outputStream.WriteLine("Time Remote Control");
                p.outputStream.WriteLine("</p>");
                p.outputStream.WriteLine("</a>");
                p.outputStream.WriteLine("<p id=\"text4\">");
                p.outputStream.WriteLine("for Meeting Assistant</br></br>");
                p.outputStream.WriteLine("</p>");
                p.outputStream.WriteLine("</div>");
                p.outputStream.WriteLine("</div>");
                p.outputStream.WriteLine("</body>");
                p.outputStream.WriteLine("</html>");
                isWebFileRequest = true;
            }

            //http://localhost:1914/*.css
            if (p.http_url.Contains(".css"))
            {
                // The static-file branches test with Contains over the whole URL, query included.
                // OpenWebFile runs before writeSuccess, so a missing or rejected file throws out
                // of this method before this branch writes a header.
                using (FileStream fs = OpenWebFile(p.http_url))
                {
                    p.writeSuccess("text/css");
                    // writeSuccess's header text may still sit in the writer's buffer. Flushing it
                    // first keeps the headers ahead of the raw file bytes copied straight into
                    // BaseStream.
                    p.outputStream.Flush();
                    fs.CopyTo(p.outputStream.BaseStream);
                }
                // Pushes the copied bytes out once the file stream has been closed.
                p.outputStream.BaseStream.Flush();
                isWebFileRequest = true;
            }
            //http://localhost:1914/*.js
            if (p.http_url.Contains(".js"))
            {
                using (FileStream fs = OpenWebFile(p.http_url))
                {
                    // Same open, header, flush and copy sequence, with the JavaScript content
                    // type; the pages' "../jquery.min.js" is served here.
                    p.writeSuccess("application/javascript");
                    p.outputStream.Flush();
                    fs.CopyTo(p.outputStream.BaseStream);
                }
                p.outputStream.BaseStream.Flush();
                isWebFileRequest = true;
            }
            //http://localhost:1914/*.ico
            if (p.http_url.Contains(".ico"))
            {
                using (FileStream fs = OpenWebFile(p.http_url))
                {
                    // Serves the favicons the pages link under icon/vm and icon/rc.
                    p.writeSuccess("image/x-icon");
                    p.outputStream.Flush();
                    fs.CopyTo(p.outputStream.BaseStream);
                }
                p.outputStream.BaseStream.Flush();
                isWebFileRequest = true;
            }
            //http://localhost:1914/*.png
            if (p.http_url.Contains(".png"))
            {
                using (FileStream fs = OpenWebFile(p.http_url))
                {
                    // Serves the menu images under img/ and the apple-touch icons.
                    p.writeSuccess("image/png");
                    p.outputStream.Flush();
                    fs.CopyTo(p.outputStream.BaseStream);
                }
                p.outputStream.BaseStream.Flush();
                isWebFileRequest = true;
            }
            //http://localhost:1914/*.mp3
            if (p.http_url.Contains(".mp3"))
            {
                using (FileStream fs = OpenWebFile(p.http_url))
                {
                    // The timer page's bell is offered as MP3 and Ogg; the browser picks one of
                    // the two sources.
                    p.writeSuccess("audio/mpeg");
                    p.outputStream.Flush();
                    fs.CopyTo(p.outputStream.BaseStream);
                }
                p.outputStream.BaseStream.Flush();
                isWebFileRequest = true;
            }
            //http://localhost:1914/*.ogg
            if (p.http_url.Contains(".ogg"))
            {
                using (FileStream fs = OpenWebFile(p.http_url))
                {
                    // Ogg source of the same bell.
                    p.writeSuccess("audio/ogg");
                    p.outputStream.Flush();
                    fs.CopyTo(p.outputStream.BaseStream);
                }
                p.outputStream.BaseStream.Flush();
                isWebFileRequest = true;
            }
            //if we didn't get any requests..
            if (!isWebFileRequest)
            {
                // Login page for any request that no branch answered. Its form submits a GET to
                // "menu" with a single "password" field, which produces exactly the
                // "/menu?password=..." URL the menu check expects.
                p.writeSuccess("text/html");
                p.outputStream.WriteLine("<!DOCTYPE html>");
                p.outputStream.WriteLine("<html>");
                p.outputStream.WriteLine("<head>");
                p.outputStream.WriteLine("<title>Remote Control</title>");
                p.outputStream.WriteLine("<link rel=\"stylesheet\" href=\"boilerplate.css\">");
                p.outputStream.WriteLine("<link rel=\"stylesheet\" href=\"login.css\">");
                p.outputStream.WriteLine("<meta charset=\"utf-8\">");
                p.outputStream.WriteLine("<meta name=\"viewport\" content=\"initial-scale = 1.0,maximum-scale = 1.0\">");
                p.outputStream.WriteLine("</head>");
                p.outputStream.WriteLine("<body>");
                p.outputStream.WriteLine("<div id=\"primaryContainer\" class=\"primaryContainer clearfix\">");
                p.outputStream.WriteLine("<div id=\"box\" class=\"clearfix\">");
                p.outputStream.WriteLine("<form action=\"menu\" method=\"get\">");
                p.outputStream.WriteLine("<label id=\"formgroup\">");
                p.outputStream.WriteLine("<p id=\"text\">");
                p.outputStream.WriteLine("Remote Control Password");
                p.outputStream.WriteLine("</p>");
                p.outputStream.WriteLine("<input id=\"textinput\" type=\"text\" name=\"password\" value=\"\"></input>");
                p.outputStream.WriteLine("</label>");
                p.outputStream.WriteLine("<input id=\"input\" type=\"submit\" value=\"Login\"></input>");
                p.outputStream.WriteLine("</form>");
                p.outputStream.WriteLine("</div>");
                p.outputStream.WriteLine("</div>");
                p.outputStream.WriteLine("</body>");
                p.outputStream.WriteLine("</html>");
            }
        }

        /// <summary>
        /// None of the pages above send POST. This logs the URL to the console, reads the whole
        /// body and echoes it back inside a test page.
        /// </summary>
        public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
        {
            Console.WriteLine("POST request: {0}", p.http_url);
            // The body is read in full before any part of the response is written.
            string data = inputData.ReadToEnd();

            p.writeSuccess("text/html");
            p.outputStream.WriteLine("<html><body><h1>test server</h1>");
            p.outputStream.WriteLine("<a href=/test>return</a><p>");
            // HtmlEncode turns markup characters in the body into entities, so the echo shows them
            // as text.
            p.outputStream.WriteLine("postbody: <pre>{0}</pre>", WebUtility.HtmlEncode(data));
        }
    }

    /// <summary>
    /// Starts the server and holds the UI context that the request handlers marshal through.
    /// </summary>
    public class RemoteControl
    {
        /// <summary>
        /// The listener thread created by Start.
        /// </summary>
        public Thread thread;

        /// <summary>
        /// Static and replaced by every Start call; the GET handler calls Send on it for each
        /// window access. It is null until Start runs. If Start ran on a thread without a
        /// SynchronizationContext, it stays null and those Send calls throw NullReferenceException.
        /// </summary>
        public static System.Threading.SynchronizationContext uiContext;

        /// <summary>
        /// Must be called on the UI thread so that Current is the WPF dispatcher's context. Returns
        /// 0 without waiting for the listener, so a port that cannot be bound shows up only through
        /// ErrorManager. Example: Start(1914) captures the context, builds a MyHttpServer for port
        /// 1914 and returns 0 at once.
        /// </summary>
        public int Start(int port)
        {
            uiContext = System.Threading.SynchronizationContext.Current;
            HttpServer worker = new MyHttpServer(port);
            // IsBackground is left false, so the listener thread is a foreground thread as far as
            // process shutdown is concerned.
            thread = new Thread(worker.listen);
            thread.Start();
            return 0;
        }
    }
}
