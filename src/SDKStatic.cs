/*
 * Keeps the process-wide list of device servers. AddSDKQueue creates one server for each setting
 * whose IP is dotted IPv4, GetVideoServer returns the first server whose IP string matches, and
 * ClearSDKQueue disposes each server before swapping in an empty queue.
 */
using ExamData;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MergeDevSDK
{
    public static class SDKStatic
    {
        internal static ulong VideoServerID = 0UL;//我的id与数据库的Serial对应
        public static ConcurrentQueue<HikVideoServer> SDKServerQueue { get; private set; } = new ConcurrentQueue<HikVideoServer>();

        public static HikVideoServer GetVideoServer(string ip)
        {
            foreach (var item in SDKServerQueue)
            {
                // When several settings share an IP, only the server added first is returned.
                if (item.IP == ip) return item;
            }
            return null;
        }

        public static void ClearSDKQueue()
        {
            foreach (var item in SDKServerQueue)
            {
                item.Dispose();
            }
            SDKServerQueue = new ConcurrentQueue<HikVideoServer>();
        }

        public static void AddSDKQueue(List<MergeDevSettings> mergeDevList)
        {
            foreach (var merDevSet in mergeDevList)
            {
                // Invalid IPs are skipped without a message; each valid setting starts its own
                // loop thread as soon as it is constructed.
                if (!Regex.IsMatch(merDevSet.IP, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
                {
                    continue;
                }
                var vs = new HikVideoServer(merDevSet.IP, merDevSet.Port, merDevSet.UserName, merDevSet.Password);
                SDKServerQueue.Enqueue(vs);
            }
        }
    }
}
