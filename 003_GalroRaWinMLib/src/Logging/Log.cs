using System;
using System.IO;

namespace GalroRa.WinMLib.Logging
{
        public class Log
        {
            public static string LogFilePath { get; set; }
            public static Boolean Enabled { get; set; }
            
            static Log()
            {
                Enabled = true;
                LogFilePath = "software.log";
            }
            /// <summary>
            /// Writes message into log file
            /// </summary>
            /// <param name="Msg"></param>
            /// <param name="Params"></param>
            public static void Write(string Msg, params object[] Params)
            {
                if (!Enabled)
                {
                    return;
                }

                FileStream fs = null;
                TextWriter tw = null;
                try
                {
                    // Each call opens, appends and closes the file, so lines are on disk at once
                    // and no handle stays open between calls.
                    fs = new FileStream(LogFilePath, FileMode.Append, FileAccess.Write);
                    tw = new StreamWriter(fs);
                    // Each line begins with a local timestamp and two spaces, e.g. "2024-01-31
                    // 14:05:09  message".
                    tw.Write("{0}  ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Msg is a format string: literal braces in it must be doubled, or the write
                    // fails and is lost silently.
                    tw.WriteLine(Msg, Params);
                    tw.Flush();
                }
                catch
                {
                    // NOTE: in exception do not try to write in to log file :-),
                    //       system will be loaded unnecessarily and if there's problem
                    //       in log facility, software will go into endless loop
                }
                finally
                {
                    if (tw != null)
                    {
                        tw.Close();
                    }
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    fs = null;
                    tw = null;
                }
            }            
        }
    
}
