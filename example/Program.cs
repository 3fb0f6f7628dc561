/*
 * Drives the demo: builds a farm in a new temporary folder, lays the feature files and runs each
 * receiver call through Step. It then starts an in-process ASP.NET host and prints the page for
 * each language. Step snapshots the farm as text through State before and after its action, prints
 * the set difference, then prints any new log lines. logLinesShown carries the log position from
 * step to step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;

namespace Example
{
    /// <summary>
    /// Plays SharePoint's part: builds a stand-in farm in a fresh temporary folder, installs,
    /// activates and deactivates the four features, printing what each step changed, then renders
    /// the web controls, the web part and the field control in a page hosted in-process.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// An absolute path, read after every step. logLinesShown counts the lines already printed,
        /// so each step shows only lines added during it.
        /// </summary>
        private const string LogFile = @"C:\Temp\UtilityLogger.txt";
        private static int logLinesShown;

        public static void Main()
        {
            // A new GUID in N form gives each run an empty folder, so zone and feature files of
            // earlier runs never appear in a diff.
            string root = Path.Combine(Path.GetTempPath(), "clf20-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // The loggers write their default file, named C:\Temp\UtilityLogger.txt, in the working folder.
            Environment.CurrentDirectory = root;
            CLF20FeatureReceiver.Logger.LogSwitch = true;
            CLF20WebAppReceiver.Logger.LogSwitch = true;
            Console.WriteLine("Farm folder: " + root);

            DemoFarm demo = new DemoFarm(root, "http://localhost/");
            demo.AddPageLayouts();
            DemoFarm.LayFeatureFile("CLF20WebApp", "App_Browsers", "compat.browser");
            DemoFarm.LayFeatureFile("CLF20WebApp", "JavaScript", "clf20.js");
            DemoFarm.LayFeatureFile("LorveLix", "App_Browsers", "lorvelix.browser");
            DemoFarm.LayFeatureFile("LorveLix", "JavaScript", "menu.js");
            DemoFarm.LayFeatureFile("LorveLix", "CSS", "lantador.css");
            DemoFarm.LayFeatureFile("LorveLix", "CSS", "IEMenu6.css");

            // The deployment pack receives the same LorveLix properties as the LorveLix receiver,
            // both parented on the site.
            SPFeatureReceiverProperties webAppFeature = DemoFarm.Properties(demo.WebApp, "CLF20WebApp");
            SPFeatureReceiverProperties siteFeature = DemoFarm.Properties(demo.Site, "LorveLix");
            CLF20WebAppReceiver.CustomActions webAppReceiver = new CLF20WebAppReceiver.CustomActions();
            Lantador.CLF20DeploymentPack.Features.CLF20DeploymentPack.CLF20DeploymentPackEventReceiver deploymentPack =
                new Lantador.CLF20DeploymentPack.Features.CLF20DeploymentPack.CLF20DeploymentPackEventReceiver();
            LorveLix.FeatureReceiver lorveLix = new LorveLix.FeatureReceiver();

            // Each diff is taken against what the earlier steps left, so a Deactivating step's
            // removals are measured after its Activated step.
            Step(demo, "001 CLF20FeatureReceiver: FeatureInstalled", () => new CLF20FeatureReceiver.CustomActions().FeatureInstalled(webAppFeature));
            Step(demo, "002 CLF20WebAppReceiver: FeatureInstalled", () => webAppReceiver.FeatureInstalled(webAppFeature));
            Step(demo, "002 CLF20WebAppReceiver: FeatureActivated", () => webAppReceiver.FeatureActivated(webAppFeature));
            Step(demo, "002 CLF20WebAppReceiver: FeatureDeactivating", () => webAppReceiver.FeatureDeactivating(webAppFeature));
            Step(demo, "005 CLF20DeploymentPack: FeatureInstalled", () => deploymentPack.FeatureInstalled(siteFeature));
            Step(demo, "005 CLF20DeploymentPack: FeatureActivated", () => deploymentPack.FeatureActivated(siteFeature));
            Step(demo, "007 LorveLix: FeatureActivated", () => lorveLix.FeatureActivated(siteFeature));
            Step(demo, "007 LorveLix: FeatureDeactivating", () => lorveLix.FeatureDeactivating(siteFeature));

            // ApplicationHost runs the page in a new application domain, whose statics start
            // empty, so Setup builds another farm over the same root. The page never sees the
            // modifications, update counts or layouts that the steps made in memory.
            PageHost host = PageHost.Start(Path.Combine(root, "web"), typeof(PageHost));
            host.Setup(root);
            foreach (string lang in new[] { "EN", "FR" })
            {
                Console.WriteLine();
                Console.WriteLine("== GET /Default.aspx?Lang=" + lang);
                Console.WriteLine(host.Get("Default.aspx", "Lang=" + lang));
            }
        }

        /// <summary>Runs one step as SharePoint would and prints the lines of the farm's state it added (+) or removed (-).</summary>
        private static void Step(DemoFarm demo, string title, Action step)
        {
            // Except is a set difference: identical lines count once, so a change in how often a
            // line occurs prints nothing.
            List<string> before = State(demo);
            step();
            List<string> after = State(demo);
            Console.WriteLine();
            Console.WriteLine("== " + title);
            foreach (string line in before.Except(after)) Console.WriteLine("  - " + line);
            foreach (string line in after.Except(before)) Console.WriteLine("  + " + line);
            // A missing log reads as empty. If the file became shorter, Skip prints nothing and
            // the count resets to the new length.
            string[] log = File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];
            foreach (string line in log.Skip(logLinesShown)) Console.WriteLine("  log: " + line);
            logLinesShown = log.Length;
        }

        private static List<string> State(DemoFarm demo)
        {
            List<string> state = new List<string>();
            foreach (SPWebConfigModification mod in demo.WebService.WebConfigModifications)
                state.Add("web service modification: " + Describe(mod));
            foreach (SPWebConfigModification mod in demo.WebApp.WebConfigModifications)
                state.Add("web application modification: " + Describe(mod));
            foreach (SPWebConfigModification mod in demo.WebApp.AppliedWebConfigModifications)
                state.Add("applied to web.config: " + Describe(mod));
            // Both update counts share one line, so any Update shows as that line removed and
            // re-added, e.g. web application updates going from 0 to 1.
            state.Add("web service updates: " + demo.WebService.UpdateCount + ", web application updates: " + demo.WebApp.UpdateCount);
            foreach (KeyValuePair<SPUrlZone, SPIisSettings> zone in demo.WebApp.IisSettings)
            {
                string folder = zone.Value.Path.FullName;
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    state.Add("zone " + zone.Key + " file: " + file.Substring(folder.Length + 1));
            }
            AddWebs(state, demo.Site.RootWeb);
            foreach (PageLayout layout in PublishingWeb.GetPublishingWeb(demo.Site.RootWeb).GetAvailablePageLayouts())
                state.Add("available page layout: " + layout.Name);
            return state;
        }

        private static void AddWebs(List<string> state, SPWeb web)
        {
            state.Add("web " + web.ServerRelativeUrl + ": MasterUrl " + web.MasterUrl + ", CustomMasterUrl " + web.CustomMasterUrl);
            // Keys are sorted for a stable order. Cast<string> assumes every key is a string.
            foreach (string key in web.AllProperties.Keys.Cast<string>().OrderBy(k => k))
                state.Add("web " + web.ServerRelativeUrl + ": property " + key + " = " + web.AllProperties[key]);
            foreach (SPWeb subWeb in web.Webs) AddWebs(state, subWeb);
        }

        private static string Describe(SPWebConfigModification mod)
        {
            return string.Format("[{0}, {1}, {2}] {3} / {4} = {5}", mod.Owner, mod.Type, mod.Sequence, mod.Path, mod.Name, mod.Value);
        }
    }
}
