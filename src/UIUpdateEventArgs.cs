/*
 * Carries one message from HikVideoServer.UIUpdated; the constructor chosen fills either the
 * log-list row or the message-box options.
 */
using System;

namespace MergeDevSDK
{
    /// <summary> UIUpdated事件的参数 </summary>
    public class UIUpdateEventArgs : EventArgs
    {
        public string Message { get; }
        /// <summary> 日志列表的行号 </summary>
        public ushort LogBoxRow { get; }
        public bool WithTime { get; }
        public bool NewLine { get; }
        /// <summary> 消息框保留的最多行数 </summary>
        public int MaxLines { get; }

        /// <summary>
        /// Log-list form: WithTime and NewLine stay false and MaxLines stays 0.
        /// </summary>
        public UIUpdateEventArgs(string message, ushort logBoxRow)
        {
            Message = message;
            LogBoxRow = logBoxRow;
        }

        /// <summary>
        /// Message-box form: LogBoxRow stays 0.
        /// </summary>
        public UIUpdateEventArgs(string message, bool withTime, bool newLine, int maxLines)
        {
            Message = message;
            WithTime = withTime;
            NewLine = newLine;
            MaxLines = maxLines;
        }
    }
}
