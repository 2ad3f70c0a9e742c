/*
 * Exercises registration, dynamic decoding, login refusal, picture upload and disposal end to end.
 * Each instance points HCNETSDK_STANDIN_DIR at a fresh temp folder, queues jobs on a registered
 * HikVideoServer and wakes its loop thread. Results come from two places: the UIUpdated events,
 * captured together with the raising thread, and decoder.log in that folder. Dispose unsubscribes
 * and clears the static server registry, so no server outlives its test.
 */
using Config;
using DrawPics;
using ExamData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MergeDevSDK.Tests
{
    /// <summary>
    /// The library's jobs against the decoder stand-in, read back from the UIUpdated events
    /// and the stand-in's record. Each test gets its own record folder.
    /// </summary>
    public sealed class DecoderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Events are raised on the server's loop thread, so a thread-safe blocking queue hands
        /// them to the test thread; the Thread is kept so a test can join the loop.
        /// </summary>
        private readonly BlockingCollection<Tuple<object, UIUpdateEventArgs, Thread>> events = new BlockingCollection<Tuple<object, UIUpdateEventArgs, Thread>>();
        private readonly VideoSetting camera = new VideoSetting { IP = "127.0.0.2", Port = 8000, Channel = 1, UserName = "admin", Password = "12345" };

        public DecoderTests()
        {
            Directory.CreateDirectory(dir);
            // The variable is process-wide and is set before any server is registered, so each
            // test's record lands in its own folder.
            Environment.SetEnvironmentVariable("HCNETSDK_STANDIN_DIR", dir);
            GlobalSettingArr.G_CarVideoSettingsArr = new[]
            {
                new CarVideoSettings { Num = 1 }, new CarVideoSettings { Num = 2 }, new CarVideoSettings { Num = 3, Shift = 1 }
            };
            // The event is static; without the matching unsubscribe in Dispose, handlers of
            // finished test instances would keep collecting.
            HikVideoServer.UIUpdated += OnUIUpdated;
        }

        public void Dispose()
        {
            HikVideoServer.UIUpdated -= OnUIUpdated;
            SDKStatic.ClearSDKQueue();
        }

        private void OnUIUpdated(object sender, UIUpdateEventArgs e)
        {
            events.Add(Tuple.Create(sender, e, Thread.CurrentThread));
        }

        private Tuple<object, UIUpdateEventArgs, Thread> NextEvent()
        {
            // Waits up to 5 s for the next event and fails the test on timeout.
            Assert.True(events.TryTake(out var e, 5000), "no UIUpdated event");
            return e;
        }

        private string[] Record()
        {
            string log = Path.Combine(dir, "decoder.log");
            // The record file exists only after the first recorded call, so a missing file counts
            // as no lines.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        private void WaitForRecord(string line)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 5 s, because uploads finish on the loop thread after the
            // test has moved on.
            while (!Record().Any(l => l.StartsWith(line)))
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "not recorded: " + line);
                Thread.Sleep(50);
            }
        }

        private static HikVideoServer Register(string password)
        {
            SDKStatic.AddSDKQueue(new List<MergeDevSettings>
            {
                new MergeDevSettings { IP = "127.0.0.1", Port = 8000, UserName = "admin", Password = password }
            });
            return SDKStatic.GetVideoServer("127.0.0.1");
        }

        private static void Decode(HikVideoServer server, uint window, VideoSetting video, int car)
        {
            server.DynamicDecodingQueue.Enqueue(new DynamicDecodingStruct
            {
                TargetWindowNum = window, VideoSetting = video, ProjectType = "起步", CarSet = new CarVideoSettings { Num = car }
            });
            server.LoopThreadResetEvent.Set();
        }

        private static void Upload(HikVideoServer server, object drawObj, byte channel, byte window)
        {
            server.UploadPicQueue.Enqueue(new PicToUploadStruct { DrawObj = drawObj, outputDisChaIndex = channel, outputPicWinIndex = window });
            server.LoopThreadResetEvent.Set();
        }

        [Fact]
        public void AddSDKQueue_RegistersIPv4DecodersOnly_AndClearDisposesThem()
        {
            SDKStatic.AddSDKQueue(new List<MergeDevSettings>
            {
                new MergeDevSettings { IP = "127.0.0.1", Port = 8000, UserName = "admin", Password = "12345" },
                new MergeDevSettings { IP = "decoder.local", Port = 8000, UserName = "admin", Password = "12345" },
                new MergeDevSettings { IP = "127.0.0.3", Port = 8000, UserName = "admin", Password = "12345" }
            });

            // The host-name entry is skipped, leaving the two IPv4 decoders.
            Assert.Equal(2, SDKStatic.SDKServerQueue.Count);
            Assert.Equal("127.0.0.3", SDKStatic.GetVideoServer("127.0.0.3").IP);
            Assert.Null(SDKStatic.GetVideoServer("127.0.0.4"));
            HikVideoServer[] servers = SDKStatic.SDKServerQueue.ToArray();
            SDKStatic.ClearSDKQueue();
            Assert.Empty(SDKStatic.SDKServerQueue);
            Assert.All(servers, s => Assert.True(s.IsDiposed));
        }

        [Fact]
        public void DynamicDecoding_StartsOnTheDecodeChannel_OrSaysWhyNot()
        {
            HikVideoServer server = Register("12345");

            // Window 3 shows as decode channel 11 in the record, and window 17 is channel 25, so
            // the offset is 8.
            Decode(server, 3, camera, 3);
            var success = NextEvent();
            Assert.Equal(FormControlToUpdate.LogBox, success.Item1);
            Assert.Equal("3号车->调用起步视频成功", success.Item2.Message);
            Assert.Equal(1, success.Item2.LogBoxRow); // car 3 less its shift of 1 in G_CarVideoSettingsArr
            // DevFacType 0 picks the first listed protocol, which the record names PRIVATE.
            Assert.Contains(Record(), l => l.StartsWith("decode user=") && l.Contains(" chan=11 from=127.0.0.2:8000 channel=1 protocol=PRIVATE "));

            // The host-name camera is rejected before any decode call, which is why only one
            // decode line appears at the end.
            Decode(server, 3, new VideoSetting { IP = "camera.local" }, 1);
            Assert.Equal("1号车->调用起步视频未成功-ip错误", NextEvent().Item2.Message);

            // Two events follow: the decoder's own error first, then the car's log line with the
            // same code.
            Decode(server, 17, camera, 2); // decode channel 25, past the stand-in's channels 9 to 24
            Assert.Equal("合码器'127.0.0.1'解码通道17启动动态解码失败: 错误码:4", NextEvent().Item2.Message);
            Assert.Equal("2号车->调用起步视频未成功-错误码:4", NextEvent().Item2.Message);

            // The protocols are indexed 0 to 2, so 3 is one past the end.
            camera.DevFacType = 3; // the stand-in lists 3 protocols
            Decode(server, 1, camera, 2);
            Assert.Equal(FormControlToUpdate.MessageBox, NextEvent().Item1);
            Assert.Equal("2号车->调用起步视频未成功-错误码:17", NextEvent().Item2.Message);
            Assert.Single(Record(), l => l.StartsWith("decode "));
        }

        [Fact]
        public void Login_WithoutPassword_IsRefused()
        {
            // An empty password makes login fail with code 1; the job is reported as failed and
            // nothing reaches the record.
            HikVideoServer server = Register("");

            Decode(server, 1, camera, 1);
            var refused = NextEvent();
            Assert.Equal(FormControlToUpdate.MessageBox, refused.Item1);
            Assert.Equal("合码器'127.0.0.1'登录失败: 错误码:1", refused.Item2.Message);
            Assert.Equal("1号车->调用起步视频未成功-错误码:1", NextEvent().Item2.Message);
            Assert.Empty(Record());
        }

        [Fact]
        public void PicUpload_PutsInfoAndTraceOnTheDisplayChannel()
        {
            HikVideoServer server = Register("12345");

            Upload(server, new DrawStuInfoPics("1号车", "考生: 张三"), 2, 0);
            Upload(server, new DrawTracePics(new Point(0, 480), new Point(959, 480)), 2, 1);
            // Worked numbers: display index 2 becomes display 3, and window indexes 0 and 1 become
            // windows 1 and 2 at x=0 and x=960, both 960 pixels square at y=960, holding pictures
            // 5 and 6.
            WaitForRecord("show display=3 window=2 pic=6 x=960 y=960 w=960 h=960");
            string[] record = Record();
            Assert.Contains("show display=3 window=1 pic=5 x=0 y=960 w=960 h=960 enable=1", record);
            Assert.Contains(record, l => l.StartsWith("upload seq=5 "));
            Assert.Contains(record, l => l.StartsWith("upload seq=6 "));
            using (var info = new Bitmap(Path.Combine(dir, "pic5.jpg")))
            using (var trace = new Bitmap(Path.Combine(dir, "pic6.jpg")))
            {
                Assert.Equal(new Size(960, 960), info.Size);
                // Navy is R 0, B 128; the loose bounds allow for JPEG compression.
                Assert.True(info.GetPixel(900, 900).B > 100 && info.GetPixel(900, 900).R < 40, "info background");
                Assert.True(trace.GetPixel(100, 100).GetBrightness() > 0.9, "trace background");
                // The line runs along y=480 from x=0 to 959, so the centre pixel is red.
                Assert.True(trace.GetPixel(480, 480).R > 200 && trace.GetPixel(480, 480).G < 80, "trace line");
            }

            // Window 0 takes info pictures, so a trace there is refused with a message-box event
            // instead of an upload.
            Upload(server, new DrawTracePics(), 1, 0); // a trace where the info picture goes
            var wrongKind = NextEvent();
            Assert.Equal(FormControlToUpdate.MessageBox, wrongKind.Item1);
            Assert.StartsWith("127.0.0.1合码器上传图片:", wrongKind.Item2.Message);

            // Channel 8 is not uploaded, while channel 0 is and shows as display 1, window 1,
            // picture 1; together with pictures 5 and 6 that makes three uploads.
            Upload(server, new DrawStuInfoPics("8"), 8, 0);
            Upload(server, new DrawStuInfoPics("1"), 0, 0);
            WaitForRecord("show display=1 window=1 pic=1 ");
            Assert.Equal(3, Record().Count(l => l.StartsWith("upload ")));
        }

        [Fact]
        public void Dispose_EndsTheLoopAndLogsOut_Once()
        {
            HikVideoServer server = Register("12345");
            Decode(server, 1, camera, 1);
            // The first event comes from the loop thread, which is captured for the join below.
            Thread loop = NextEvent().Item3;

            server.Dispose();
            Assert.True(loop.Join(2000), "loop thread still running");
            Assert.True(server.IsDiposed);
            Assert.Single(Record(), l => l.StartsWith("logout "));

            var watch = Stopwatch.StartNew();
            // A second Dispose returns within 500 ms and does not log out a second time.
            server.Dispose();
            Assert.True(watch.ElapsedMilliseconds < 500);
            Assert.Single(Record(), l => l.StartsWith("logout "));
        }
    }
}
