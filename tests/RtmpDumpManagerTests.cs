/*
 * Drives RtmpDumpManager, which runs rtmpdump as a child process and passes on its output lines
 * through DataReceivedEvent, against a local RTMP server. One test checks only the command line.
 * The other two start real downloads, wait on events raised from the process output, and then
 * check the file: kept byte for byte after a finished download, deleted after Stop ends a running
 * one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CanaillePlus.API.RtmpDump;
using CanaillePlus.Business;
using Xunit;

namespace CanaillePlus.Tests
{
    /// <summary>Runs Debian's rtmpdump from the build output against the RTMP stand-in of stubs/rtmp, started by tests/run.</summary>
    public class RtmpDumpManagerTests
    {
        [Fact]
        public void GetParameters_places_the_setting_command_before_the_quoted_addresses()
        {
            var manager = new RtmpDumpManager("/tmp/a b.flv", "rtmp://127.0.0.1/vod/emission.flv", null);

            // A null Emission is accepted. The setting's options come first, then -r with the
            // quoted address after two spaces, then -o with the quoted output path, whose space
            // survives, then --resume.
            Assert.Equal("--timeout 30 -r  \"rtmp://127.0.0.1/vod/emission.flv\" -o \"/tmp/a b.flv\" --resume", manager.GetParameters());
        }

        [Fact]
        public void Download_writes_the_served_video_hands_on_rtmpdumps_lines_and_keeps_it_on_Stop()
        {
            Emission emission = new EmissionManager(ParamsManager.GetSearchURL("Cuisine de Minuit")).GetEmissions().First();
            string outputFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            var lines = new List<string>();
            var ended = new ManualResetEvent(false);
            var manager = new RtmpDumpManager(outputFile, emission.UrlHD, emission);
            manager.DataReceivedEvent += (sender, e) =>
            {
                // A null Data marks the end of the output; every other line is kept for the checks
                // below.
                if (e.Data == null) ended.Set(); else lines.Add(e.Data);
            };

            manager.Start();

            // The 20-second limit makes a hung process fail the test instead of blocking it.
            Assert.True(ended.WaitOne(20000));
            // Waiting for the process itself ensures the file is complete before Stop and the byte
            // comparison.
            manager.p.WaitForExit();
            manager.Stop();
            // The served file is found relative to the build output directory.
            string served = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/rtmp/media/emission.flv");
            Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(outputFile));
            Assert.Contains(lines, l => l.Contains("Download complete"));
            Assert.Contains(lines, l => l.Contains("(100.0%)"));
            File.Delete(outputFile);
        }

        [Fact]
        public void Stop_ends_a_running_download_and_deletes_its_file()
        {
            string outputFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".flv");
            var started = new ManualResetEvent(false);
            // This live stream never ends, so the download is still running when Stop is called.
            var manager = new RtmpDumpManager(outputFile, "rtmp://127.0.0.1/live/sans-fin", null);
            manager.DataReceivedEvent += (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains("Starting download")) started.Set();
            };
            manager.Start();
            // Waiting for the start line ensures the output file exists before Stop.
            Assert.True(started.WaitOne(20000));
            // A separate handle by Id lets the test wait for the exit after Stop.
            Process process = Process.GetProcessById(manager.p.Id);
            Assert.True(File.Exists(outputFile));

            manager.Stop();

            // Stop must end the process within five seconds and remove the partial file.
            Assert.True(process.WaitForExit(5000));
            Assert.False(File.Exists(outputFile));
        }
    }
}
