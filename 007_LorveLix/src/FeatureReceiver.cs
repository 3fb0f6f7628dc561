/*
 * Switches every web in a site collection to a custom master page when the feature activates, and
 * restores the saved master page URLs when it deactivates. Activation stores each web's current
 * URLs in its AllProperties under OldMasterUrl and OldCustomMasterUrl, then points the web at
 * Lantador.master, walking the web tree recursively. It then adds a web.config trust-level
 * modification and copies three feature subfolders into every IIS zone directory of the web
 * application. Deactivation reads the saved keys back, falls back to default.master when a saved
 * file is missing, and removes the web.config entries by owner. Logger appends timestamped lines
 * to a text file and returns error text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using System.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.IO;

namespace LorveLix
{
    /// <summary>
    /// Static helper: every call goes through the two-argument WriteLog, gated by LogSwitch.
    /// </summary>
    public class Logger
    {

        #region Member var
        /// <summary>
        /// Starts true, so logging is on until LogSwitch is set false; being static, the switch is
        /// shared by all callers in the process.
        /// </summary>
        private static bool blnLogSwitch = true;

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

        #endregion

        /// <summary>
        /// Overloads method to write the log in the default file
        /// </summary>
        /// <param name="strLogMsg">Message to be logged</param>
        /// <returns>If error occurs returns the error message</returns>
        public static string WriteLog(string strLogMsg)
        {
            string strLogFile = @"C:\Temp\UtilityLogger.txt";
            return WriteLog(strLogMsg, strLogFile);

        }

        /// <summary>
        /// Writes a message to the log file
        /// </summary>
        /// <param name="strLogMsg">Message to be logged</param>
        /// <param name="sLogFile">Log file location</param>
        public static string WriteLog(string strLogMsg, string sLogFile)
        {
            // An empty return means success; on failure the exception message is returned instead.
            string strReturn = String.Empty;
            TextWriter tOpenFile = null;
            try
            {
                // With the switch off nothing is touched and the empty string comes back.
                if (LogSwitch)
                {
                    // An existing file is appended to; otherwise its directory is ensured before
                    // the file is created.
                    if (File.Exists(sLogFile))
                    {
                        tOpenFile = File.AppendText(sLogFile);
                    }
                    else
                    {
                        //Create Direcotory first if not present, or file can't be created
                        string strDirectory = null;
                        // The directory is the text before the last backslash, so "C:\Logs\a.txt"
                        // gives "C:\Logs"; a bare name such as "a.txt" checks C:\Temp, while
                        // CreateText resolves "a.txt" against the current directory.
                        int iPos = sLogFile.LastIndexOf(@"\");
                        if (iPos < 0)
                        {
                            //set to default directory if nothing is provided
                            strDirectory = @"C:\Temp";
                        }
                        else
                        {
                            strDirectory = sLogFile.Substring(0, iPos);
                        }

                        if (!Directory.Exists(strDirectory))
                        {
                            Directory.CreateDirectory(strDirectory);
                        }

                        tOpenFile = File.CreateText(sLogFile);

                    }

                    // Each line is DateTime.Now in the current culture's default format, then ":
                    // ", then the message.
                    tOpenFile.WriteLine(DateTime.Now + ": " + strLogMsg);
                    tOpenFile.Close();
                }
                return strReturn;
            }
            catch (Exception e)
            {
                // Any exception from the checks, directory creation or writing is caught, and only
                // its Message goes back to the caller.
                strReturn = e.Message;
                return strReturn;
            }
            finally
            {
                // Runs on both paths, so the handle is released even when WriteLine throws;
                // closing an already closed writer has no further effect.
                if (tOpenFile != null)
                {
                    tOpenFile.Close();
                }
            }
        }
    }
}

namespace LorveLix
{
    /// <summary>
    /// Acts only when the feature's parent is an SPSite; for any other parent, activation and
    /// deactivation do nothing.
    /// </summary>
    public class FeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Both URLs are relative to the site collection root and are prefixed with the root web's
        /// server-relative URL before use.
        /// </summary>
        private const string defaultMasterUrl = "/_catalogs/masterpage/default.master";
        private const string customizedMasterUrl = "/_catalogs/masterpage/Lantador.master";
        /// <summary>
        /// Instance fields overwritten by each web processed, so they hold whichever URL was
        /// computed last.
        /// </summary>
        string defaultMaster;
        string customMaster;


        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {  
            
        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            
        }


        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;
            if (site != null)
            {
                SPWeb rootWeb = site.RootWeb;
                // Saving before overwriting is what lets DeactivateWeb restore these values later.
                rootWeb.AllProperties["OldMasterUrl"] = rootWeb.MasterUrl;
                rootWeb.AllProperties["OldCustomMasterUrl"] = rootWeb.CustomMasterUrl;

                // A root site's server-relative URL is "/", so the prefix is dropped to avoid
                // "//_catalogs"; for a root at "/sites/a" the result is
                // "/sites/a/_catalogs/masterpage/Lantador.master".
                customMaster = (rootWeb.ServerRelativeUrl.Length == 1 ? "" : rootWeb.ServerRelativeUrl) + customizedMasterUrl;

                defaultMaster = defaultMasterUrl;

                rootWeb.MasterUrl = customMaster;
                rootWeb.CustomMasterUrl = customMaster;
                // Persists the saved properties and new URLs for the root before the subwebs are
                // visited.
                rootWeb.Update();

                //enumerate subsite
                foreach (SPWeb web in rootWeb.Webs)
                {
                    // ProcessSubWebs updates, recurses into and disposes each web it is given.
                    ProcessSubWebs(web, true);
                }
                // Runs after the master pages are switched; its exceptions are logged and
                // rethrown, so activation fails.
                CopyFilesToWebAppFolder(properties);
            }
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;
            if (site != null)
            {
                SPWeb rootWeb = site.RootWeb;

                // The root web is restored directly rather than through ProcessSubWebs, which
                // would dispose it, and site.RootWeb is not opened here.
                DeactivateWeb(rootWeb);
                rootWeb.Update();
                foreach (SPWeb web in rootWeb.Webs)
                {
                    ProcessSubWebs(web, false);
                }

                if (rootWeb.MasterUrl != customMaster)
                {
                    try
                    {
                        bool dummy = rootWeb.GetFile(customMaster).Exists;
                        SPFile file = rootWeb.GetFile(customMaster);
                        SPFolder dummyFolder = file.ParentFolder;
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                // The trust level added on activation is found by its owner and removed.
                SPWebApplication webApp = site.WebApplication;
                // Iterating over a copied list lets Remove change the real collection without
                // breaking the enumeration.
                foreach (SPWebConfigModification modification in new List<SPWebConfigModification>(webApp.WebConfigModifications))
                {
                    if (modification.Owner == typeof(FeatureReceiver).FullName)
                        webApp.WebConfigModifications.Remove(modification);
                }
                webApp.Update();
                // Pushes the saved modification set out to the web.config files of the farm's web
                // applications.
                SPFarm.Local.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
            }
        }

        /// <summary>
        /// isActivation selects between saving and switching URLs, or restoring them; the same
        /// choice is passed down the whole subtree.
        /// </summary>
        private void ProcessSubWebs(SPWeb web, bool isActivation)
        {
            if (isActivation)
            {
                web.AllProperties["OldMasterUrl"] = web.MasterUrl;
                web.AllProperties["OldCustomMasterUrl"] = web.CustomMasterUrl;

                //if sub site is not orphan site
                if (web.ServerRelativeUrl.Length > 1)
                {
                    // Subwebs use the root's gallery: with root "/" this is
                    // "/_catalogs/masterpage/Lantador.master", with root "/sites/a" it is
                    // "/sites/a/_catalogs/masterpage/Lantador.master".
                    customMaster = (web.Site.RootWeb.ServerRelativeUrl.Length == 1 ? "" : web.Site.RootWeb.ServerRelativeUrl) + customizedMasterUrl;
                    web.MasterUrl = customMaster;
                    web.CustomMasterUrl = customMaster;
                }
            }
            else
            {
                //Resetting the master url to default.master or the old master url
                DeactivateWeb(web);
            }
            // Each web is saved before its children, so its change persists even if a descendant
            // later throws.
            web.Update();
            foreach (SPWeb subWeb in web.Webs)
            {
                ProcessSubWebs(subWeb, isActivation);
            }
            // Every web handed in was opened from a Webs collection.
            web.Dispose();
        }

        /// <summary>
        /// Restores both URLs from the saved keys when present, else sets both to the site
        /// collection's default.master.
        /// </summary>
        private void DeactivateWeb(SPWeb web)
        {
            if (web.AllProperties.ContainsKey("OldMasterUrl"))
            {
                string oldMaster = web.AllProperties["OldMasterUrl"].ToString();
                try
                {
                    // Reading Exists makes GetFile throw ArgumentException for a malformed or
                    // foreign URL, and a missing file throws it here; then the catch falls back to
                    // default.master.
                    if (!web.GetFile(oldMaster).Exists) throw new ArgumentException(oldMaster);
                    web.MasterUrl = oldMaster;
                }
                catch (ArgumentException)
                {
                    // Fallback when the saved file is missing or its URL is rejected, e.g. root
                    // "/sites/a" gives "/sites/a/_catalogs/masterpage/default.master".
                    defaultMaster = (web.Site.RootWeb.ServerRelativeUrl.Length == 1 ? "" : web.Site.RootWeb.ServerRelativeUrl) + defaultMasterUrl; 
                    web.MasterUrl = defaultMaster;  //break inheritance
                }

                // The custom master URL is restored separately, so one URL can fall back while the
                // other is restored.
                string oldCustomMaster = web.AllProperties["OldCustomMasterUrl"].ToString();
                try
                {
                    if (!web.GetFile(oldCustomMaster).Exists) throw new ArgumentException(oldCustomMaster);
                    web.CustomMasterUrl = web.AllProperties["OldCustomMasterUrl"].ToString();
                }
                catch (ArgumentException)
                {
                    defaultMaster = (web.Site.RootWeb.ServerRelativeUrl.Length == 1 ? "" : web.Site.RootWeb.ServerRelativeUrl) + defaultMasterUrl; 
                    web.CustomMasterUrl = defaultMaster; //break inheritance
                }
                // Removing the keys means a later deactivation of this web takes the else branch
                // and gets default.master.
                web.AllProperties.Remove("OldMasterUrl");
                web.AllProperties.Remove("OldCustomMasterUrl");
            }
            else
            {
                // Reached for a web that has no saved keys, such as one activation never
                // processed.
                defaultMaster = (web.Site.RootWeb.ServerRelativeUrl.Length == 1 ? "" : web.Site.RootWeb.ServerRelativeUrl) + defaultMasterUrl; 
                web.MasterUrl = defaultMaster;
                web.CustomMasterUrl = defaultMaster; //break inheritance
            }
        }

        //To Copy file to the application folder are
        private void CopyFilesToWebAppFolder(SPFeatureReceiverProperties properties)
        {
            
            try
            {
                SPSite site = (properties.Feature.Parent as SPSite);

                SPWebApplication webApp = site.WebApplication;

                // Called first; its errors are logged and swallowed, so copying still proceeds.
                changeWebConfigSetting(webApp);

                // The display name is used as the folder name under TEMPLATE\FEATURES.
                string featureFolderName = properties.Definition.DisplayName;

                // GetGenericSetupPath("Template") gives the TEMPLATE folder of the SharePoint
                // install, so the result ends in FEATURES\name\.
                string fullPath = String.Format(@"{0}\FEATURES\{1}\", SPUtility.GetGenericSetupPath(@"Template"), featureFolderName);
                string[] subFolders = new string[] { "App_Browsers", "JavaScript", "CSS" };
                for (int i = 0; i < subFolders.Length; i++)
                {
                    string sourcePath = Path.Combine(fullPath, subFolders[i]);
                    // Each zone has its own IIS directory, so the same files are copied once per
                    // zone.
                    foreach (SPUrlZone zone in webApp.IisSettings.Keys)
                    {
                        SPIisSettings iisSettings = webApp.IisSettings[zone];
                        string destPath = Path.Combine(iisSettings.Path.ToString(), subFolders[i]);
                        
                        // A missing source subfolder makes GetFiles throw; the outer catch logs
                        // and rethrows it.
                        string[] fileList = Directory.GetFiles(sourcePath, "*.*");
                        foreach (string file in fileList)
                        {
                            string browsersPath = "";
                            string fileName = Path.GetFileName(file);
                            if (!Directory.Exists(destPath))
                                Directory.CreateDirectory(destPath);
                            // Only files from the CSS folder get a BrowserSpecific subfolder;
                            // CreateDirectory does nothing if it already exists.
                            if(subFolders[i] == "CSS")
                            {
                                browsersPath = Path.Combine(destPath, @"BrowserSpecific");
                                Directory.CreateDirectory(browsersPath);
                            }
                            // From the CSS folder this file goes to BrowserSpecific; in another
                            // folder browsersPath is empty and the target is the bare file name.
                            if (fileName == @"IEMenu6.css")
                            {
                                File.Copy(file, Path.Combine(browsersPath, fileName), true);
                            }
                            else
                            {
                                // The true argument overwrites existing files, so reactivation
                                // replaces earlier copies.
                                File.Copy(file, Path.Combine(destPath, fileName), true);
                            }
                        }
                    }                        
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("In FeatureActivated() of CLF20WebAppReceiver.CustomActions: " + ex.Message);
                // Plain throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Changing web config settings
        /// </summary>
        /// <param name="webApp"></param>
        private void changeWebConfigSetting(SPWebApplication webApp)
        {
            try
            {
                #region changeWebConfig
                // Update configuration in the web.config referred by the specified Web console.
                System.Collections.ObjectModel.Collection<SPWebConfigModification> collection = webApp.WebConfigModifications;
                // Targets the level attribute of the trust element under system.web.
                SPWebConfigModification webconfigmodification = new SPWebConfigModification("level", "configuration/system.web/trust");
                webconfigmodification.Value = "WSS_Medium";
                // Owner identifies these entries so deactivation can find and remove them by owner.
                webconfigmodification.Owner = typeof(FeatureReceiver).FullName;
                webconfigmodification.Sequence = 1;
                // EnsureAttribute sets the attribute to Value and adds it when absent.
                webconfigmodification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
                // Skips adding when the collection already holds an entry it counts as equal, so
                // repeated activations add at most one.
                if (!collection.Contains(webconfigmodification))
                    collection.Add(webconfigmodification);

                // Save the web application, then apply those changes to all Web servers in the farm
                webApp.Update();
                SPFarm.Local.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                #endregion

            }
            catch (Exception ex)
            {
                // Errors are written with their full text and stack, then dropped without
                // rethrowing.
                Logger.WriteLog(@"Update Web.Config Error : " + ex.ToString());
            }
        }
    }
}
