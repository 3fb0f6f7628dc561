using System;
using System.IO;

namespace CLF20WebAppReceiver
{
	/// <summary>
	/// File logger that writes only while LogSwitch is on; it is off by default, so every WriteLog
	/// call is a no-op until a caller enables it.
	/// </summary>
	public class Logger
	{
		public Logger()
		{
		}

		/// <summary>
		/// Static, so the switch is shared by every caller in the process.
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

		public static string WriteLog(string strLogMsg) // writes log entry to log text file		
		{
			string sLogFile = @"C:\Temp\UtilityLogger.txt";
			return WriteLog(strLogMsg, sLogFile);
		}

		/// <summary>
		/// Returns an empty string on success or when logging is off, and the exception message on
		/// failure; it never throws.
		/// </summary>
		public static string WriteLog(string strLogMsg, string sLogFile) // writes log entry to log text file		
		{
            string strResult = string.Empty;
            TextWriter tw = null;

            try
            {
                // Process: If there is an existing log file append to it with the sent parameters
                //			If there is no log file create new one.

                if (blnLogSwitch)
                {
                    if (File.Exists(sLogFile))
                    {
                        tw = File.AppendText(sLogFile);

                    }
                    else   //Text File didn't exist create one
                    {
                        string sDirectory = null;
                        // A path without a backslash falls back to C:\Temp for the directory
                        // check, although the file itself is still created relative to the current
                        // directory.
                        int intLastPathPart = sLogFile.LastIndexOf("\\");

                        if (intLastPathPart < 0)
                        {
                            sDirectory = @"C:\Temp";

                        }
                        else
                        {
                            sDirectory = sLogFile.Substring(0, intLastPathPart);
                        }

                        if (!Directory.Exists(sDirectory))
                        {
                            Directory.CreateDirectory(sDirectory);
                        }

                        tw = File.CreateText(sLogFile);
                    }

                    tw.WriteLine(System.DateTime.Now + ": " + strLogMsg);
                    // Closed here and again in finally; closing twice is allowed, and the finally
                    // covers the write-failure path.
                    tw.Close();
                }
                else
                {
                    //logswitch off so no logging
                }

                return strResult;
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
                return strResult;
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
		}
	}
}
