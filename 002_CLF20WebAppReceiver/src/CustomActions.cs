using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebControls;
using System.Collections.Generic;
using System.IO;

namespace CLF20WebAppReceiver
{
    /// <summary>
    /// Feature receiver scoped to a web application: activation registers two SafeControl entries
    /// and copies the feature's App_Browsers and JavaScript files into every zone's site folder;
    /// deactivation removes the entries.
    /// </summary>
    public class CustomActions : SPFeatureReceiver
    {
        //  a name, xpath for the modification entry, value of the modification, and a type
        private struct ModificationEntry
        {
            public string Name;
            public string XPath;
            public string Value;
            public SPWebConfigModification.SPWebConfigModificationType ModType;

            public ModificationEntry(string Name, string XPath, string Value,
                SPWebConfigModification.SPWebConfigModificationType ModType)
            {
                this.Name = Name;
                this.XPath = XPath;
                this.Value = Value;
                this.ModType = ModType;
            }
        }

        private string ownerName = "CLF2_0";
        /// <summary>
        /// Each Name is an XPath predicate that must identify exactly the node Value creates, so
        /// the modification can be found again and removed; keep Name and Value in step when
        /// changing either.
        /// </summary>
        private ModificationEntry[] Entries = new ModificationEntry[]
    {
        new ModificationEntry(
            "SafeControl[@Assembly='MOSSCustomization, Version=1.0.0.0, Culture=neutral, " +
              "PublicKeyToken=87b3862cbac5fbaa'][@Namespace='MOSSCustomization'][@TypeName='*']" +
              "[@Safe='True'][@AllowRemoteDesigner='True']",
            "configuration/SharePoint/SafeControls",
            "<SafeControl Assembly=\"MOSSCustomization, Version=1.0.0.0, " +
              "Culture=neutral, PublicKeyToken=87b3862cbac5fbaa\" Namespace=\"MOSSCustomization\" " +
              "TypeName=\"*\" Safe=\"True\" AllowRemoteDesigner=\"True\"/>",
            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode),
        new ModificationEntry(
            "SafeControl[@Assembly='METATagsGenerator, Version=1.0.0.0, " +
              "Culture=neutral, PublicKeyToken=a829a4422cc33d65']" +
              "[@Namespace='METATagsGenerator'][@TypeName='*'][@Safe='True']" +
              "[@AllowRemoteDesigner='True']",
            "configuration/SharePoint/SafeControls",
            "<SafeControl Assembly=\"METATagsGenerator, Version=1.0.0.0, " +
              "Culture=neutral, PublicKeyToken=a829a4422cc33d65\" Namespace=\"METATagsGenerator\"" +
              " TypeName=\"*\" Safe=\"True\" AllowRemoteDesigner=\"True\"/>",
            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode)
    };

        /// <summary>
        /// Only logs; any failure while logging is caught so installation is not blocked.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.WriteLog("In FeatureInstalled() of CLF20WebAppReceiver.CustomActions.");
                Logger.WriteLog("properties.Feature==null: " + Convert.ToString(properties.Feature == null));
            }
            catch (Exception exc)
            {
                Logger.WriteLog("In FeatureInstalled() of CLF20WebAppReceiver.CustomActions: " + exc.Message);
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            Logger.WriteLog("In FeatureActivated() of CLF20WebAppReceiver.CustomActions.");

            //  get the URL of the web app in which the feature has been activated
            //  and get the full path of the folders containing the files from this CLF dll
            //  directory
            //  iterate through all of the files
            //  copy the file over to its destination in the physical drive for the web application
            //  iterate through the collection of SafeControl modifications
            //  apply them to the web.config

            try
            {
                // Assumes a web-application-scoped feature; any other parent makes the cast throw,
                // which the catch logs and rethrows.
                SPWebApplication spWebApp = (SPWebApplication)properties.Feature.Parent;
                Logger.WriteLog("spWebApp.Name: " + spWebApp.Name);

                foreach (ModificationEntry modEntry in Entries)
                {
                    spWebApp.WebConfigModifications.Add(CreateModification(modEntry));
                }
                // Modifications are saved and applied before files are copied; a copy failure below
                // does not undo them, and the catch logs and rethrows it.
                spWebApp.Update();
                spWebApp.WebService.ApplyWebConfigModifications();

                // The feature's display name is used as its folder name under TEMPLATE\FEATURES,
                // so the two must match or GetFiles throws.
                string sFeatureLocation = properties.Definition.DisplayName;
                string sBasePath = string.Format("{0}\\FEATURES\\{1}\\",
                    Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath("Template"),
                    sFeatureLocation);
                //  App_Browsers
                //  JavaScript
                string[] arrSubFolders = new string[] { "App_Browsers", "JavaScript" };
                for (int j = 0; j < arrSubFolders.Length; j++)
                {
                    //  set the source path
                    string sSourcePath = Path.Combine(sBasePath, arrSubFolders[j]);
                    Logger.WriteLog("sSourcePath: " + sSourcePath);

                    //  get the IIS settings of each zone
                    foreach (SPUrlZone urlZone in spWebApp.IisSettings.Keys)
                    {
                        SPIisSettings iisSettings = spWebApp.IisSettings[urlZone];
                        string sDestPath = Path.Combine(iisSettings.Path.ToString(), arrSubFolders[j]);

                        Logger.WriteLog("destPath: " + sDestPath);

                        //  get all the file paths in this directory
                        string[] arrFilePaths = Directory.GetFiles(sSourcePath, "*.*");
                        foreach (string sFilePath in arrFilePaths)
                        {
                            //  get the file name from the current path then concatentate
                            //  with destPath, then use File.Copy to copy it
                            string sFileName = Path.GetFileName(sFilePath);

                            // The destination folder is created only when there is at least one
                            // file to copy into it.
                            if (!Directory.Exists(sDestPath))
                            {
                                Directory.CreateDirectory(sDestPath);
                            }
                            // Overwrite is true, so reactivating replaces files already copied.
                            System.IO.File.Copy(sFilePath, Path.Combine(sDestPath, sFileName), true);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog("In FeatureActivated() of CLF20WebAppReceiver.CustomActions: " + exc.Message);
                throw;
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            Logger.WriteLog("In FeatureDeactivating() of CLF20WebAppReceiver.CustomActions.");

            //  get the web app in which the feature has been activated
            //  and remove the SafeControl modifications from the web.config

            try
            {
                SPWebApplication spWebApp = (SPWebApplication)properties.Feature.Parent;
                Logger.WriteLog("spWebApp.Name: " + spWebApp.Name);

                Logger.WriteLog("spWebApp.WebConfigModifications.Count: " +
                    Convert.ToString(spWebApp.WebConfigModifications.Count));

                bool blnTemp = false;

                foreach (ModificationEntry modEntry in Entries)
                {
                    Logger.WriteLog("In deleting WebConfigModifications[i]");
                    if (!(blnTemp))
                    {
                        // Only the first successful removal is recorded; later calls still run,
                        // and blnTemp stays true once any entry was found.
                        blnTemp = spWebApp.WebConfigModifications.Remove(CreateModification(modEntry));
                    }
                    else
                    {
                        spWebApp.WebConfigModifications.Remove(CreateModification(modEntry));
                    }
                    Logger.WriteLog("blnTemp: " + Convert.ToString(blnTemp));
                }

                // Changes are applied and saved only if at least one entry was removed; with none
                // found, web.config is left untouched.
                if (blnTemp)
                {
                    // Persists the web application and then applies the saved changes through the
                    // farm's web service, so the removal reaches web.config and survives.
                    SPWebService spWebService = spWebApp.Farm.Services.GetValue<SPWebService>();
                    spWebApp.Update();
                    spWebService.ApplyWebConfigModifications();
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog("In FeatureActivated() of CLF20WebAppReceiver.CustomActions: " + exc.Message);
            }
        }

        private SPWebConfigModification CreateModification(ModificationEntry modEntry)
        {
            SPWebConfigModification mod = new SPWebConfigModification(modEntry.Name,
                                                                      modEntry.XPath);

            // Owner, Name, XPath, Sequence, Type and Value are built identically for add and
            // remove, so Remove in FeatureDeactivating can match the entries added on activation.
            mod.Owner = ownerName;
            mod.Sequence = 0;
            mod.Type = modEntry.ModType;
            mod.Value = modEntry.Value;

            return mod;
        }
    }
}
