using System;
using System.IO;

namespace CLF20FeatureReceiver
{
    ///<summary>
    /// The utility class to log information.
    ///</summary>
    public class Logger
    {
        public Logger()
        {
        }

        /// <summary>
        /// Logging is off by default, so every WriteLog call does nothing until LogSwitch is set to
        /// true. The flag is static, so one setting applies to all callers.
        /// </summary>
        private static bool blnLogSwitch = false;
        public static bool LogSwitch
        {
            get
            {
                return blnLogSwitch;
            }
            set
            {
                blnLogSwitch = value;
            }
        }

        ///<summary>
        /// To write the log entry by a given string message.
        ///</summary>
        ///<param name="strLogMsg">string message to log</param>
        public static string WriteLog(string strLogMsg)
        {
            string sLogFile = @"C:\Temp\UtilityLogger.txt";

            return WriteLog(strLogMsg, sLogFile);
        }

        ///<summary>
        /// To write the log entry by a given string message and supplied file name.
        ///</summary>
        ///<param name="strLogMsg">string message to log</param>
        ///<param name="sLogFile">the log file name</param>
        public static string WriteLog(string strLogMsg, string sLogFile)
        {
            // An empty string means success or that logging is off. On failure the exception
            // message is returned instead of thrown, so callers must check the result.
            string strStatus = string.Empty;
            TextWriter tw = null;
            try
            {
                if (blnLogSwitch)
                {
                    if (File.Exists(sLogFile))
                    {
                        tw = File.AppendText(sLogFile);
                    }
                    else
                    {
                        string sLogFolder = null;
                        // A bare file name such as "log.txt" has no backslash, so its folder falls
                        // back to C:\Temp. The file itself is still created relative to the
                        // current directory.
                        int iLastPathIndex = sLogFile.LastIndexOf(@"\");
                        if (iLastPathIndex < 0)
                        {
                            sLogFolder = @"C:\Temp";
                        }
                        else
                        {
                            sLogFolder = sLogFile.Substring(0, iLastPathIndex);
                        }

                        if (!Directory.Exists(sLogFolder))
                        {
                            Directory.CreateDirectory(sLogFolder);
                        }

                        tw = File.CreateText(sLogFile);
                    }
                    // The timestamp comes from DateTime.Now, so it uses local time and the current
                    // culture's format.
                    tw.WriteLine(DateTime.Now + ": " + strLogMsg);
                    tw.Close();
                }
                return strStatus;
            }
            catch (Exception ex)
            {
                strStatus = ex.Message;
                return strStatus;
            }
            finally
            {
                // This closes the writer when WriteLine fails. After a successful write it repeats
                // the earlier Close, which has no effect.
                if (tw != null)
                    tw.Close();
            }
        }
    }
}
