using System;
using System.IO;

namespace METATagsGenerator
{
    public class Logger
    {
        /// <summary>
        /// A single process-wide switch. While false, every WriteLog call writes nothing and
        /// returns an empty string.
        /// </summary>
        static bool blnLogSwitch = true; // Log switch

        public Logger()
        {

        }

        public static bool LogSwitch
        {
            get { return Logger.blnLogSwitch; }
            set { Logger.blnLogSwitch = value; }
        }
        
        //----------------------------------------
        // Writes to the default log file
        //----------------------------------------
        public static string WriteLog(string strLogMsg)
        {
            string sLogFile = "C:\\Temp\\UtilityLogger.txt"; // Destination log file

            return WriteLog(strLogMsg, sLogFile);
        }

        //--------------------------------
        // Writes to the specified log file
        //--------------------------------
        public static string WriteLog(string strLogMsg, string sLogFile)
        {
            // Error buffer (empty by default)
            string strErr = string.Empty;

            // Create a new log file object
            System.IO.TextWriter objLog = null;

            try
            {
                if (Logger.blnLogSwitch)
                {
                    if (File.Exists(sLogFile)) // Check if such a file exists
                    {
                        // Yes it is there, open it
                        objLog = File.AppendText(sLogFile);
                    }
                    else
                    {
                        // No it is not there, Check if such a dir exists
                        string sLogDir = null;
                        // The directory is everything before the last backslash, so
                        // "D:\Logs\a.txt" gives "D:\Logs". A name without a backslash makes
                        // C:\Temp the directory that is ensured.
                        int intIndex = sLogFile.LastIndexOf("\\");
                        if (intIndex < 0) // No \ means no destination defined
                        {
                            sLogDir = @"C:\Temp";
                        }
                        else // destination defined => get it 
                        {
                            sLogDir = sLogFile.Substring(0, intIndex);
                        }
                        if (!Directory.Exists(sLogDir))
                        {
                            Directory.CreateDirectory(sLogDir);
                        }

                        // Create the file
                        objLog = File.CreateText(sLogFile);
                    }

                    // Write data into the file
                    objLog.WriteLine(DateTime.Now + ": " + strLogMsg);

                    // Close the file
                    objLog.Close();
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            finally
            {
                // This covers an exception thrown after the file was opened. Closing a
                // StreamWriter that is already closed has no effect.
                if (objLog != null) objLog.Close();
            }

            // return
            return strErr;
        }//end function

    }//end class

}//end namespace
