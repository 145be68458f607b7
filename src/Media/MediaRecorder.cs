/*
 * Wraps the ffmpeg executable to list DirectShow audio devices, open device property and crossbar
 * dialogs, and record an audio input to an MP3. The one-shot helpers each start their own ffmpeg,
 * read its whole error stream synchronously, and pick a result by searching its lines for fixed
 * text, keeping device lists and parsed pin numbers in static fields. Recording uses the shared
 * static process instead: StartRecording reads settings from the main window through
 * uiContext.Send and launches ffmpeg with asynchronous output handlers, and StopRecording later
 * asks it to quit through standard input. The noerror flag links the two, since Process_Exited
 * reports a failure only when ffmpeg ends without StopRecording having set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MA.Misc;

namespace MA.Media
{
    public class MediaRecorder
    {

        /// <summary>
        /// Filled anew by each GetAudioInputs call.
        /// </summary>
        public static List<string> AudioInputDevices = new List<string>();
        /// <summary>
        /// Filled anew by each GetAudioInputsSimple call.
        /// </summary>
        public static List<string> AudioInputDevicesSimple = new List<string>();

        /// <summary>
        /// Crossbar input pin numbers parsed from ffmpeg trace output by VideoCrossbarWindow and
        /// AudioCrossbarWindow; each stays 0 until a matching line is parsed.
        /// </summary>
        public static int SelectedPinVideo = 0;
        public static int SelectedPinAudio = 0;

        /// <summary>
        /// The one recording process shared by StartRecording, StopRecording and the event
        /// handlers; StartRecording closes and replaces it on each call, so only the latest
        /// recording can be stopped.
        /// </summary>
        public static Process process = new Process();
        /// <summary>
        /// Set true by StopRecording before it tells ffmpeg to quit and reset to false by
        /// StartRecording; Process_Exited treats an exit as an error only while it is false.
        /// </summary>
        public static bool noerror = false;
        
        /// <summary>
        /// Every launcher below picks one of these paths by Environment.Is64BitOperatingSystem; the
        /// path is relative, so where it points depends on the current directory.
        /// </summary>
        public const string ffmpeg_x86_path = @"External/ffmpeg.exe";
        public const string ffmpeg_x64_path = @"External/ffmpeg.exe";

        /// <summary>
        /// Runs ffmpeg once with the input name testes and prints what it writes to standard error;
        /// ReadToEnd blocks until ffmpeg closes that stream, so the "-q" line is written only
        /// afterwards.
        /// </summary>
        public static void FFmpegTest()
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.Arguments = "-i testes";
            process.Start();
            Console.WriteLine(process.StandardError.ReadToEnd());
            process.StandardInput.WriteLine("-q");
        }

        /// <summary>
        /// Lists DirectShow device alternative names by running ffmpeg's device listing against a
        /// dummy input and scanning its error output, where the listing is written.
        /// </summary>
        public static List<string> GetAudioInputs()
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.Arguments = "-list_devices true -f dshow -i dummy";

            process.Start();


            // Reading standard error to the end before WaitForExit lets ffmpeg finish writing;
            // waiting first could stall it on a full pipe.
            string line = process.StandardError.ReadToEnd();
            string[] lines = line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            Console.WriteLine(line);


            // find turns true on the "DirectShow audio devices" header, so only lines after it are
            // collected; the header test runs after the collect test, so the header line itself is
            // never added.
            bool find = false;
            // The shared list is cleared and refilled, and the same instance is returned, so a
            // list a caller kept from an earlier call changes as well.
            AudioInputDevices.Clear();
            for (int i = 0; i < lines.Length; i++)
            {
                // Keeps only quoted "Alternative name" lines, skipping the dummy input; the name
                // is the text between the first and last double quote, so Alternative name "abc"
                // yields abc.
                if (find && lines[i].Contains("Alternative name") && !(lines[i].Contains("dummy")) && lines[i].Contains('"'))
                {
                    Console.WriteLine( GetSubstringByString("\"", "\"", lines[i]) );
                    AudioInputDevices.Add(GetSubstringByString("\"", "\"", lines[i]));
                }
                if (lines[i].Contains("DirectShow audio devices"))
                {
                    find = true;
                }
            }

            // WaitForExit follows the full read, so it returns once ffmpeg has ended; Close then
            // releases the Process resources.
            process.WaitForExit();
            process.Close();

            return AudioInputDevices;
        }

        /// <summary>
        /// Same listing run as GetAudioInputs, but collects the quoted lines that are not
        /// "Alternative name" lines and fills AudioInputDevicesSimple instead.
        /// </summary>
        public static List<string> GetAudioInputsSimple()
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.Arguments = "-list_devices true -f dshow -i dummy";

            process.Start();


            string line = process.StandardError.ReadToEnd();
            string[] lines = line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            Console.WriteLine(line);


            bool find = false;
            AudioInputDevicesSimple.Clear();
            for (int i = 0; i < lines.Length; i++)
            {
                // Any later quoted line that lacks both "Alternative name" and "dummy" counts as a
                // device; each is added in output order and duplicates are kept.
                if (find && !(lines[i].Contains("Alternative name")) && !(lines[i].Contains("dummy")) && lines[i].Contains('"'))
                {
                    Console.WriteLine(GetSubstringByString("\"", "\"", lines[i]));
                    AudioInputDevicesSimple.Add(GetSubstringByString("\"", "\"", lines[i]));
                }
                if (lines[i].Contains("DirectShow audio devices"))
                {
                    find = true;
                }
            }

            process.WaitForExit();
            process.Close();

            return AudioInputDevicesSimple;
        }

        /// <summary>
        /// Returns the text of c between the first occurrence of a and the last occurrence of b.
        /// </summary>
        public static string GetSubstringByString(string a, string b, string c)
        {
            try
            {
                // Start is just past the first a and the length runs up to the last b. For c =
                // x"abc"y with both delimiters a quote, start is 2 and length is 5 - 1 - 1 = 3,
                // giving abc.
                return c.Substring((c.IndexOf(a) + a.Length), (c.LastIndexOf(b) - c.IndexOf(a) - a.Length));
            }
            catch (ArgumentOutOfRangeException)
            {
                // With no delimiter, IndexOf and LastIndexOf give -1 and the length is -1 - (-1) -
                // 1 = -1; a lone quote also gives -1; both throw and yield null. A null c throws
                // NullReferenceException, which is not caught.
                return null;
            }
        }

        /// <summary>
        /// Puts a backslash before each double quote so a value can sit inside the quoted arguments
        /// built below, so Mic "A" becomes Mic \"A\". A null value returns null, which string
        /// concatenation turns into an empty name.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Opens the device's video property dialog through ffmpeg and maps the first recognised
        /// error line to a code: 1 for a missing property, 2 for an output error, 3 for an I/O
        /// error, 0 when none appears.
        /// </summary>
        public static int VideoInputSettings(string DeviceName)
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            // The escaped device name is wrapped in quotes, so spaces in it stay part of one
            // argument.
            process.StartInfo.Arguments = "-f dshow -show_video_device_dialog true -i video=\"" + EscapeArgument(DeviceName) + "\"";

            process.Start();

            // ReadToEnd returns only when ffmpeg closes its error stream, so this call blocks for
            // as long as ffmpeg runs, dialog included.
            string line = process.StandardError.ReadToEnd();
            string[] lines = line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            Console.WriteLine(line);


            // Lines are scanned in order and each line is tested in the order below, so the first
            // matching line decides the code; the early returns skip WaitForExit and only Close
            // the process.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("requested filter does not have a property"))
                {
                    process.Close();
                    return 1;
                }
                if (lines[i].Contains("output error"))
                {
                    process.Close();
                    return 2;
                }
                if (lines[i].Contains("I/O error"))
                {
                    process.Close();
                    return 3;
                }
            }
            process.WaitForExit();
            process.Close();
            return 0;
        }

        /// <summary>
        /// Audio counterpart of VideoInputSettings: the same launch and the same codes, with the
        /// audio property dialog and an audio= input.
        /// </summary>
        public static int AudioInputSettings(string DeviceName)
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.Arguments = "-f dshow -show_audio_device_dialog true -i audio=\"" + EscapeArgument(DeviceName) + "\"";

            process.Start();

            string line = process.StandardError.ReadToEnd();
            string[] lines = line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            Console.WriteLine(line);


            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("requested filter does not have a property"))
                {
                    process.Close();
                    return 1;
                }
                if (lines[i].Contains("output error"))
                {
                    process.Close();
                    return 2;
                }
                if (lines[i].Contains("I/O error"))
                {
                    process.Close();
                    return 3;
                }
            }
            process.WaitForExit();
            process.Close();
            return 0;
        }

        /// <summary>
        /// Opens the video crossbar dialog with trace logging and reads back the routed pin: 0
        /// after storing a pin in SelectedPinVideo, 2 after storing the pin from an unable-to-get
        /// line, 3 for an output error, 4 for an I/O error, 1 for All info found, and 0 when
        /// nothing matches.
        /// </summary>
        public static int VideoCrossbarWindow(string DeviceName)
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            // -loglevel trace makes ffmpeg print the crossbar routing lines that the loop below
            // searches for.
            process.StartInfo.Arguments = "-loglevel trace -f dshow -show_video_crossbar_connection_dialog true -i video=\"" + EscapeArgument(DeviceName) + "\"";

            process.Start();

            string line = process.StandardError.ReadToEnd();
            string[] lines = line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            Console.WriteLine(line);


            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("Video Decoder\" related output pin: " ))
                {
                    int pos = lines[i].IndexOf("Video Decoder\" related output pin: ");
                    // Takes the characters at offsets 55 and 56 from the start of the 35-character
                    // marker and drops spaces, so "7 " parses as 7 and "12" as 12; a line too
                    // short for those offsets throws IndexOutOfRangeException and non-digits make
                    // int.Parse throw FormatException.
                    string pin = lines[i][pos + 55].ToString() + lines[i][pos + 56].ToString();
                    pin = pin.Replace(" ", string.Empty);
                    SelectedPinVideo = int.Parse(pin);

                    process.Close();
                    // The parsed pin text is also shown through MainWindow.Alert with level 0,
                    // after the process is closed.
                    MainWindow.GetMainWindowReference().Alert(pin, 0);
                    return 0;
                }

                if (lines[i].Contains("Unable to get crossbar is routed to from pin"))
                {
                    int pos = lines[i].IndexOf("Unable to get crossbar is routed to from pin ");
                    // The 45-character marker ends with a space, so pos + 45 is the first
                    // character after it; only that one character is read and parsed, so 3 becomes
                    // pin 3.
                    string pin = lines[i][pos + 45].ToString() ;
                    Console.WriteLine(pin);
                    SelectedPinVideo = int.Parse(pin.Replace(" ", string.Empty));

                    process.Close();
                    return 2;
                }

                if (lines[i].Contains("output error"))
                {
                    process.Close();
                    return 3;
                }
                if (lines[i].Contains("I/O error"))
                {
                    process.Close();
                    return 4;
                }
                // Tested last, so a line holding both this text and an earlier marker returns the
                // earlier code.
                if (lines[i].Contains("All info found"))
                {
                    process.Close();
                    return 1;
                }
            }
            // Reached only when no line matched; the caller then gets 0, the same code as a parsed
            // pin.
            process.WaitForExit();
            process.Close();
            return 0;
        }

        /// <summary>
        /// Audio counterpart of VideoCrossbarWindow with the same return codes, storing into
        /// SelectedPinAudio and showing no alert.
        /// </summary>
        public static int AudioCrossbarWindow(string DeviceName)
        {
            Process process = new Process();
            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.Arguments = "-loglevel trace -f dshow -show_audio_crossbar_connection_dialog true -i audio=\"" + EscapeArgument(DeviceName) + "\"";

            process.Start();
   
            string line = process.StandardError.ReadToEnd();
            string[] lines = line.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            Console.WriteLine(line);


            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("Audio Decoder\" related output pin: "))
                {
                    int pos = lines[i].IndexOf("Audio Decoder\" related output pin: ");
                    // Here the two characters read sit right after the 35-character marker, at
                    // offsets 35 and 36; spaces are removed before parsing, with the same
                    // exceptions on short lines or non-digits.
                    SelectedPinAudio = int.Parse((lines[i][pos + 35].ToString() + lines[i][pos + 36].ToString()).Replace(" ", string.Empty));

                    process.Close();
                    return 0;
                }

                // Same single-character pin read as the video version, stored in SelectedPinAudio.
                if (lines[i].Contains("Unable to get crossbar is routed to from pin"))
                {
                    int pos = lines[i].IndexOf("Unable to get crossbar is routed to from pin ");
                    string pin = lines[i][pos + 45].ToString();
                    Console.WriteLine(pin);
                    SelectedPinAudio = int.Parse(pin.Replace(" ", string.Empty));

                    process.Close();
                    return 2;
                }

                if (lines[i].Contains("output error"))
                {
                    process.Close();
                    return 3;
                }
                if (lines[i].Contains("I/O error"))
                {
                    process.Close();
                    return 4;
                }
                if (lines[i].Contains("All info found"))
                {
                    process.Close();
                    return 1;
                }
            }
            process.WaitForExit();
            process.Close();
            return 0;
        }

        /// <summary>
        /// Checks free space, gathers recording settings from the main window, then starts ffmpeg
        /// recording the chosen DirectShow audio input to an MP3; it returns right after the start
        /// without waiting.
        /// </summary>
        public static void StartRecording()
        {
            try
            {
                DriveInfo di = null;

                // uiContext.Send runs each lambda synchronously on the UI context, so di and the
                // strings below are assigned before the next statement reads them.
                MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => di = new DriveInfo(MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MediaLocation")), null);
                // Below this fixed byte count the user is alerted with SpaceError1, the record
                // visual is reset, and no process is started.
                if (di.AvailableFreeSpace < 8535784960)
                {

                    MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => MainWindow.GetMainWindowReference().Alert(((string)MainWindow.GetMainWindowReference().Resources["SpaceError1"]), 1), null);
                    MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => MainWindow.GetMainWindowReference().StageA.RecordingsContainer.ResetRecordVisual(), null);

                    return;
                }
            }
            catch (IOException ioe)
            {
                // An IOException, such as from a drive that is not ready, is only reported through
                // ErrorManager; execution then carries on and recording starts anyway.
                new ErrorManager(1, ioe.StackTrace, ioe.Message);
            }

            string RecDirectory = "";
            string CongName = "";
            string AudioInput = "";
            string AudioVideoDelay = "";
            string RecVideoPin = "";
            string RecAudioPin = "";
            string AudioSettingsBitrate = "";
            string ID3Title = "";
            
            // The output folder is the MediaLocation setting plus \MA\Recordings\ and the name of
            // the congregation selected in CongregationList, looked up by its index.
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => RecDirectory = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("MediaLocation") + @"\MA\Recordings\" + MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations()[MainWindow.GetMainWindowReference().CongregationList.SelectedIndex].Name.ToString(), null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => CongName = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetCongregations()[MainWindow.GetMainWindowReference().CongregationList.SelectedIndex].Name.ToString(), null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => AudioInput = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("RecAudioDevice"), null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => AudioVideoDelay = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("AudioVideoDelay"), null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => RecVideoPin = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("RecVideoPin"), null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => RecAudioPin = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("RecAudioPin"), null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => AudioSettingsBitrate = MainWindow.GetMainWindowReference().CurrentSessionSettings.GetSetting("AudioSettingsBitrate"), null);
            // Monday to Friday use the TitleMidMeeting resource and Saturday and Sunday
            // TitleWeekendMeeting, each followed by the short date, to form the ID3 title.
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x =>
            {
                if ((DateTime.Now.DayOfWeek != DayOfWeek.Saturday) && (DateTime.Now.DayOfWeek != DayOfWeek.Sunday))
                {
                    ID3Title = (string)MainWindow.GetMainWindowReference().Resources["TitleMidMeeting"] + " " + DateTime.Now.ToShortDateString();
                }
                else
                {
                    ID3Title = (string)MainWindow.GetMainWindowReference().Resources["TitleWeekendMeeting"] + " " + DateTime.Now.ToShortDateString();
                }
            }
            , null);
            // The previous static process is closed to release its resources before a fresh
            // Process replaces it, since StopRecording and the handlers act on whatever this field
            // holds.
            process.Close();
            process = new Process();

            // Cleared so that an exit not requested through StopRecording is reported as a
            // recording error by Process_Exited.
            noerror = false;

            if (Environment.Is64BitOperatingSystem)
            {
                process.StartInfo.FileName = ffmpeg_x64_path;
            }
            else
            {
                process.StartInfo.FileName = ffmpeg_x86_path;
            }
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            // Handlers must be attached before Start. The data handlers only fire after
            // BeginOutputReadLine and BeginErrorReadLine.
            process.ErrorDataReceived += new DataReceivedEventHandler(processFfmpeg_OutData);
            process.OutputDataReceived += new DataReceivedEventHandler(processFfmpeg_OutData);
            // Exited is raised only because EnableRaisingEvents is set; Process_Exited then runs
            // off the UI thread, which is why it goes through uiContext.Send.
            process.Exited += new EventHandler(Process_Exited);
            process.EnableRaisingEvents = true;

            // The largest real-time input buffer that can be requested.
            process.StartInfo.Arguments =  "-rtbufsize " + int.MaxValue + " -vsync cfr -thread_queue_size 512 ";
            // FFREPORT makes ffmpeg write its own log file, ffreport.log, besides the console
            // output handled here.
            process.StartInfo.EnvironmentVariables["FFREPORT"] = "file=ffreport.log:level=32";
            // Audio-only dshow capture on the crossbar pin from RecAudioPin, tagged as ID3v2.3
            // plus ID3v1 with title, artist and album, encoded by libmp3lame at
            // AudioSettingsBitrate; the file name joins CongName, the short date with / turned
            // into - and the long time with : turned into -, so neither character reaches the file
            // name.
            process.StartInfo.Arguments += "-f dshow "
            + " -crossbar_audio_input_pin_number " + RecAudioPin + "  -i audio=\"" + EscapeArgument(AudioInput) + "\" "
            + "-id3v2_version 3 -write_id3v1 1 -metadata title=\"" + EscapeArgument(ID3Title) + "\" -metadata artist=\"" + EscapeArgument(CongName) + "\" -metadata album=\"" + EscapeArgument(CongName) + "\" -metadata encoded_by=\"Meeting Assistant (by Garrovex Dalberex)\" "
            + "-codec:a libmp3lame -b:a " + AudioSettingsBitrate + " \"" + EscapeArgument(RecDirectory) + "\\" + EscapeArgument(CongName) + "_" + DateTime.Now.ToShortDateString().Replace("/", "-") + "_" + DateTime.Now.ToLongTimeString().Replace(":", "-") + ".mp3";

            // Sets ContinueTimer and runs RecordingDuration on a pool thread, started just before
            // ffmpeg, so it does not run on the calling thread.
            Task.Factory.StartNew(() =>
            {
                MainWindow.GetMainWindowReference().StageA.RecordingsContainer.ContinueTimer = true;
                MainWindow.GetMainWindowReference().StageA.RecordingsContainer.RecordingDuration();
            });

            Console.WriteLine(process.StartInfo.Arguments);
            // Start must come before BeginOutputReadLine and BeginErrorReadLine; reading both
            // streams asynchronously keeps ffmpeg from blocking on a full pipe while this method
            // returns at once.
            process.Start();

            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Asks the running recording to stop and resets the controls; it touches the buttons
        /// directly rather than through uiContext.Send, so it expects the UI thread, and it needs
        /// process started by StartRecording, as StandardInput otherwise throws.
        /// </summary>
        public static void StopRecording()
        {
            // Set before the quit request so Process_Exited, fired when ffmpeg ends, sees a
            // requested stop and raises no error alert.
            noerror = true;
            // The line goes to ffmpeg's redirected standard input, which ffmpeg reads for its
            // interactive quit key.
            process.StandardInput.WriteLine("-q");

            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.ResetRecordVisual();
            // StartRecording stays disabled until ActivateRecButtons re-enables it, together with
            // StopRecording, after its delay.
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.StartRecording.IsEnabled = false;
            Task.Factory.StartNew(() => 
                {
                    ActivateRecButtons();
                });
        }

        /// <summary>
        /// Runs on a pool thread: sleeps 8000 ms, then enables StopRecording and StartRecording
        /// through uiContext.Send, because the controls are changed on the UI context.
        /// </summary>
        private static void ActivateRecButtons()
        {
            System.Threading.Thread.Sleep(8000);

            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => MainWindow.GetMainWindowReference().StageA.RecordingsContainer.StopRecording.IsEnabled = true, null);
            MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => MainWindow.GetMainWindowReference().StageA.RecordingsContainer.StartRecording.IsEnabled = true, null);
        }

        /// <summary>
        /// Raised on a pool thread when ffmpeg ends; while noerror is still false, meaning
        /// StopRecording did not request the exit, it shows the RecErrorMisc1 alert at level 2 and
        /// resets the record visual.
        /// </summary>
        private static void Process_Exited(object sender, EventArgs e)
        {
            if (!noerror)
            {
                MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => MainWindow.GetMainWindowReference().Alert(((string)MainWindow.GetMainWindowReference().Resources["RecErrorMisc1"]), 2), null);
                MainWindow.GetMainWindowReference().StageA.RecordingsContainer.uiContext.Send(x => MainWindow.GetMainWindowReference().StageA.RecordingsContainer.ResetRecordVisual(), null);
            }
        }

        /// <summary>
        /// Shared handler for both ffmpeg streams; a null Data marks the end of a stream and empty
        /// lines are skipped, so only text lines reach the console.
        /// </summary>
        private static void processFfmpeg_OutData(object sender, DataReceivedEventArgs e)
        {
            string ffmpeg_st = e.Data;
            if (ffmpeg_st != null && ffmpeg_st.Length > 0)
            {
                Console.WriteLine(ffmpeg_st);
            }
        }
    }
}
