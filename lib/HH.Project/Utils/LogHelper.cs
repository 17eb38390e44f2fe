/*
 * Appends timestamped lines, each with its title, to a per-day file Log/yyyy-MM-dd.log under the
 * application's base directory, creating the folder when it is missing.
 */
using System;
using System.IO;

namespace HH.Project.Utils.Log
{
    /// <summary>
    /// 日志：按日写入服务目录下的Log文件夹
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="msg">内容</param>
        /// <param name="title">标题</param>
        public static void WriteLog(object msg, string title)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // The lock keeps concurrent writers in this process from interleaving lines. The date
            // for the file name is read inside it, at write time.
            lock (locker)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{title}] {msg}{Environment.NewLine}");
            }
        }
    }
}
