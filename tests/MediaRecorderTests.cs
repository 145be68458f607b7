using MA.Media;
using Xunit;

namespace MA.Tests
{
    /// <summary>
    /// MediaRecorder runs External/ffmpeg.exe from the working folder; here that is a script
    /// writing to stderr what ffmpeg writes.
    /// </summary>
    public class MediaRecorderTests : IDisposable
    {
        /// <summary>
        /// The working folder is changed for the whole process, so it is kept here and restored in
        /// Dispose.
        /// </summary>
        readonly string previousFolder = Directory.GetCurrentDirectory();
        readonly string temp = Directory.CreateTempSubdirectory().FullName;

        public MediaRecorderTests()
        {
            Directory.CreateDirectory(Path.Combine(temp, "External"));
            string script = Path.Combine(temp, "External", "ffmpeg.exe");
            // The script prints stderr.txt from its own folder to stderr whatever its arguments,
            // so each test sets the output with FfmpegWrites.
            File.WriteAllText(script, "#!/bin/sh\ncat \"$(dirname \"$0\")/stderr.txt\" >&2\n");
            // SetUnixFileMode works only on Unix-like systems, so these tests run only there.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // MediaRecorder looks for External/ffmpeg.exe under the working folder.
            Directory.SetCurrentDirectory(temp);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(temp, true);
        }

        void FfmpegWrites(params string[] lines)
        {
            // The trailing newline makes the last line complete.
            File.WriteAllText(Path.Combine(temp, "External", "stderr.txt"), string.Join(Environment.NewLine, lines) + Environment.NewLine);
        }

        [Fact]
        public void AudioInputsAreTheDevicesListedAfterTheAudioHeader()
        {
            FfmpegWrites(
                "[dshow @ 0000021a] DirectShow video devices (some may be both video and audio devices)",
                "[dshow @ 0000021a]  \"USB Capture\"",
                "[dshow @ 0000021a]     Alternative name \"@device_pnp_\\\\?\\usb#vid_0001\"",
                "[dshow @ 0000021a] DirectShow audio devices",
                "[dshow @ 0000021a]  \"Microphone (USB Audio)\"",
                "[dshow @ 0000021a]     Alternative name \"@device_cm_{33D9A762}\\wave_{4C1B}\"",
                "[dshow @ 0000021a]  \"Line In (\"Mixer\")\"",
                "[dshow @ 0000021a]     Alternative name \"@device_cm_{33D9A762}\\wave_{9E2F}\"",
                "dummy: Immediate exit requested");
            // The lists are static, so they are emptied before the call.
            MediaRecorder.AudioInputDevices.Clear();
            MediaRecorder.AudioInputDevicesSimple.Clear();

            // Only the alternative names after the audio header count; the video device before it
            // is left out.
            Assert.Equal(new[] { "@device_cm_{33D9A762}\\wave_{4C1B}", "@device_cm_{33D9A762}\\wave_{9E2F}" }, MediaRecorder.GetAudioInputs());
            // The simple names keep their inner quotes.
            Assert.Equal(new[] { "Microphone (USB Audio)", "Line In (\"Mixer\")" }, MediaRecorder.GetAudioInputsSimple());
        }

        [Fact]
        public void TheAudioCrossbarPinIsReadOrItsAbsenceReported()
        {
            FfmpegWrites(
                "[dshow @ 0000021a] Crossbar Switching Information for USB Capture:",
                "[dshow @ 0000021a]  Crossbar Output pin 0: \"Video Decoder\" related output pin: 1 current input pin: 0 compatibility mask: 1",
                "[dshow @ 0000021a]  Crossbar Output pin 1: \"Audio Decoder\" related output pin: 12 current input pin: 3 compatibility mask: 2");
            // Set to 0 first, so the assertion shows the pin came from the output.
            MediaRecorder.SelectedPinAudio = 0;

            // With an "Audio Decoder" line, the call returns 0 and its related output pin, 12,
            // becomes SelectedPinAudio.
            Assert.Equal(0, MediaRecorder.AudioCrossbarWindow("USB Capture"));
            Assert.Equal(12, MediaRecorder.SelectedPinAudio);

            FfmpegWrites(
                "[dshow @ 0000021a] Crossbar Switching Information for USB Capture:",
                "[dshow @ 0000021a] Unable to get crossbar is routed to from pin 3");

            // With the "Unable to get" line instead, the call returns 2 and the pin named there,
            // 3, is taken.
            Assert.Equal(2, MediaRecorder.AudioCrossbarWindow("USB Capture"));
            Assert.Equal(3, MediaRecorder.SelectedPinAudio);
        }
    }
}
