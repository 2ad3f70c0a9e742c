using Config;
using DrawPics;
using ExamData;
using MergeDevSDK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Example
{
    /// <summary> 如考试监控程序那样使用本库:登记合码器,切换视频,上墙考生信息与轨迹图 </summary>
    internal static class Program
    {
        private static void Main()
        {
            GlobalSettingArr.G_CarVideoSettingsArr = new[]
            {
                new CarVideoSettings { Num = 1, Shift = 0 },
                new CarVideoSettings { Num = 2, Shift = 1 }
            };
            // UIUpdated is static, so one handler sees messages from every server; the tests show
            // the sender is a FormControlToUpdate value naming the control the message is for.
            HikVideoServer.UIUpdated += (sender, e) =>
                Console.WriteLine($"[{sender}] {e.Message} (row {e.LogBoxRow}, {e.WithTime}, {e.NewLine}, {e.MaxLines})");

            // Only the IPv4 entry is registered; the tests show that a host name such as
            // decoder.local is dropped, so the count printed next is 1.
            SDKStatic.AddSDKQueue(new List<MergeDevSettings>
            {
                new MergeDevSettings { IP = "127.0.0.1", Port = 8000, UserName = "admin", Password = "12345" },
                new MergeDevSettings { IP = "decoder.local", Port = 8000, UserName = "admin", Password = "12345" }
            });
            Console.WriteLine($"registered decoders: {SDKStatic.SDKServerQueue.Count}");
            HikVideoServer server = SDKStatic.GetVideoServer("127.0.0.1");

            var camera = new VideoSetting { IP = "127.0.0.2", Port = 8000, Channel = 1, DevFacType = 0, UserName = "admin", Password = "12345" };
            server.DynamicDecodingQueue.Enqueue(new DynamicDecodingStruct
            {
                TargetWindowNum = 3, VideoSetting = camera, ProjectType = "倒车入库", CarSet = GlobalSettingArr.G_CarVideoSettingsArr[0]
            });
            // A host-name camera address takes the failure path: the tests expect an ip error
            // message for it instead of a decode.
            server.DynamicDecodingQueue.Enqueue(new DynamicDecodingStruct
            {
                TargetWindowNum = 4, VideoSetting = new VideoSetting { IP = "camera.local" }, ProjectType = "坡道定点停车",
                CarSet = GlobalSettingArr.G_CarVideoSettingsArr[1]
            });
            server.UploadPicQueue.Enqueue(new PicToUploadStruct
            {
                DrawObj = new DrawStuInfoPics("1号车", "考生: 张三", "证件号: 110101200001011234", "项目: 倒车入库"),
                outputDisChaIndex = 2, outputPicWinIndex = 0
            });
            server.UploadPicQueue.Enqueue(new PicToUploadStruct
            {
                DrawObj = new DrawTracePics(new Point(100, 800), new Point(300, 500), new Point(600, 450), new Point(850, 150)),
                outputDisChaIndex = 2, outputPicWinIndex = 1
            });
            server.LoopThreadResetEvent.Set();

            while (!server.DynamicDecodingQueue.IsEmpty || !server.UploadPicQueue.IsEmpty)
            {
                Thread.Sleep(100);
            }
            SDKStatic.ClearSDKQueue();
        }
    }
}
