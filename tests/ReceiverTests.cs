/*
 * Calls the feature receivers directly, with properties built by DemoFarm, and checks what they
 * leave behind. That covers web.config modifications and how often they are applied, files copied
 * into each IIS zone folder, log lines, available page layouts and the master page URLs of each
 * web. xUnit makes a new class instance for every test, so each test gets a fresh DemoFarm in its
 * own temporary folder. Log output is read as what one call appends to a fixed log file, which is
 * one reason tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Lantador.CLF20DeploymentPack.Features.CLF20DeploymentPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Xunit;

// The loggers' switches, the default log file and the stand-in's farm are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The feature receivers, called as SharePoint calls them on a stand-in farm in a temporary folder.</summary>
    public class ReceiverTests
    {
        /// <summary>
        /// The path carries a new GUID, so no test sees another's zone files; /sites/a is the
        /// prefix that every master URL assertion below expects.
        /// </summary>
        private readonly DemoFarm demo = new DemoFarm(Path.Combine(Path.GetTempPath(), "clf20-test-" + Guid.NewGuid().ToString("N")), "http://localhost/sites/a");

        private string[] ZoneFiles(SPUrlZone zone)
        {
            string folder = demo.WebApp.IisSettings[zone].Path.FullName;
            // Paths are made relative to the zone folder, with the +1 dropping the separator after
            // it, and sorted so assertions can compare whole arrays.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f).ToArray();
        }

        private static string NewLogLines(Action action)
        {
            const string logFile = @"C:\Temp\UtilityLogger.txt";
            // The file's length is taken before the action so that only the text the action
            // appends is returned; a missing file counts as length zero.
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            action();
            return File.ReadAllText(logFile).Substring((int)before);
        }

        [Fact]
        public void FeatureInstalledLogsWhetherFeatureAndParentAreNullAndNeverThrows()
        {
            // The switch is static, so the finally block turns it off again for the tests that
            // follow.
            CLF20FeatureReceiver.Logger.LogSwitch = true;
            try
            {
                CLF20FeatureReceiver.CustomActions receiver = new CLF20FeatureReceiver.CustomActions();
                string log = NewLogLines(() => receiver.FeatureInstalled(DemoFarm.Properties(demo.WebApp, "CLF20")));
                Assert.Contains(": properties.Feature==null: False", log);
                Assert.Contains(": properties.Feature.Parent==null: False", log);

                // Empty properties have no Feature; the null-reference message expected in the log
                // shows the call logs the failure instead of throwing, as the test name requires.
                log = NewLogLines(() => receiver.FeatureInstalled(new SPFeatureReceiverProperties()));
                Assert.Contains(": properties.Feature==null: True", log);
                Assert.Contains(": Object reference not set to an instance of an object", log);
            }
            finally
            {
                CLF20FeatureReceiver.Logger.LogSwitch = false;
            }
        }

        [Fact]
        public void WebAppActivationAppliesSafeControlsAndCopiesFilesIntoEveryZone()
        {
            // The two files laid here are the ones expected, and only ones, in each zone folder
            // afterwards.
            DemoFarm.LayFeatureFile("CLF20WebApp", "App_Browsers", "compat.browser");
            DemoFarm.LayFeatureFile("CLF20WebApp", "JavaScript", "clf20.js");
            new CLF20WebAppReceiver.CustomActions().FeatureActivated(DemoFarm.Properties(demo.WebApp, "CLF20WebApp"));

            // Two modifications, both owned by CLF2_0, one registering the METATagsGenerator
            // namespace; matching the applied list shows they were applied after being added.
            Assert.Equal(2, demo.WebApp.WebConfigModifications.Count);
            Assert.All(demo.WebApp.WebConfigModifications, m => Assert.Equal("CLF2_0", m.Owner));
            Assert.Contains(demo.WebApp.WebConfigModifications, m => m.Value.Contains("Namespace=\"METATagsGenerator\""));
            Assert.Equal(demo.WebApp.WebConfigModifications, demo.WebApp.AppliedWebConfigModifications);
            // Every zone of the web application, not only Default, must receive the same copies.
            foreach (SPUrlZone zone in demo.WebApp.IisSettings.Keys)
            {
                Assert.Equal(new[] { "App_Browsers/compat.browser", "JavaScript/clf20.js" }, ZoneFiles(zone));
            }
        }

        [Fact]
        public void WebAppActivationWithoutFeatureFolderLogsAndFailsWithModificationsApplied()
        {
            CLF20WebAppReceiver.Logger.LogSwitch = true;
            try
            {
                // The feature name Missing has no folder, so copying throws
                // DirectoryNotFoundException, which reaches the caller after being logged with the
                // class and method names.
                string log = NewLogLines(() => Assert.Throws<DirectoryNotFoundException>(() => new CLF20WebAppReceiver.CustomActions().FeatureActivated(DemoFarm.Properties(demo.WebApp, "Missing"))));
                Assert.Contains("In FeatureActivated() of CLF20WebAppReceiver.CustomActions: ", log);
                // Both modifications were applied before the copy failed and no zone received
                // files, which shows the configuration step runs first.
                Assert.Equal(2, demo.WebApp.AppliedWebConfigModifications.Count);
                Assert.Empty(ZoneFiles(SPUrlZone.Default));
            }
            finally
            {
                CLF20WebAppReceiver.Logger.LogSwitch = false;
            }
        }

        [Fact]
        public void WebAppDeactivationRemovesTheModificationsAndAppliesOnlyWhenOneWasRemoved()
        {
            CLF20WebAppReceiver.CustomActions receiver = new CLF20WebAppReceiver.CustomActions();
            SPFeatureReceiverProperties properties = DemoFarm.Properties(demo.WebApp, "CLF20WebApp");
            DemoFarm.LayFeatureFile("CLF20WebApp", "JavaScript", "clf20.js");
            DemoFarm.LayFeatureFile("CLF20WebApp", "App_Browsers", "compat.browser");
            // A modification with another owner must survive deactivation, showing that removal
            // goes by owner.
            SPWebConfigModification other = new SPWebConfigModification("other", "configuration") { Owner = "other" };
            demo.WebApp.WebConfigModifications.Add(other);
            receiver.FeatureActivated(properties);

            receiver.FeatureDeactivating(properties);
            Assert.Equal(new[] { other }, demo.WebApp.WebConfigModifications);
            Assert.Equal(new[] { other }, demo.WebApp.AppliedWebConfigModifications);
            // The count after activation and one deactivation is 2, and it stays there below.
            Assert.Equal(2, demo.WebApp.UpdateCount);

            // With the list emptied nothing owned by CLF2_0 remains, so deactivation must neither
            // apply nor update, and the applied list keeps its earlier state.
            demo.WebApp.WebConfigModifications.Clear();
            receiver.FeatureDeactivating(properties);
            Assert.Equal(new[] { other }, demo.WebApp.AppliedWebConfigModifications);
            Assert.Equal(2, demo.WebApp.UpdateCount);
        }

        [Fact]
        public void DeploymentPackInstallAddsPageParserPathsAndFullTrustAndApplies()
        {
            // Installation gets a null parent, and its modifications go to the web service: two
            // PageParserPaths entries, one per master page, and a Full trust entry, with one
            // update.
            new CLF20DeploymentPackEventReceiver().FeatureInstalled(DemoFarm.Properties(null, "CLF20DeploymentPack"));

            Assert.Equal(new[] { "configuration/SharePoint/SafeMode/PageParserPaths", "configuration/SharePoint/SafeMode/PageParserPaths", "configuration/system.web/trust" },
                demo.WebService.WebConfigModifications.Select(m => m.Path));
            Assert.Contains("CLF20Eng.master", demo.WebService.WebConfigModifications[0].Value);
            Assert.Contains("CLF20Fra.master", demo.WebService.WebConfigModifications[1].Value);
            Assert.Equal("Full", demo.WebService.WebConfigModifications[2].Value);
            Assert.Equal(1, demo.WebService.UpdateCount);
            // Applying the web service's modifications must reach the web application's applied
            // list.
            Assert.Equal(demo.WebService.WebConfigModifications, demo.WebApp.AppliedWebConfigModifications);
        }

        [Fact]
        public void DeploymentPackActivationLimitsPageLayoutsToCLF20PageLayoutAndItsChildren()
        {
            // The gallery receives three layouts, of which activation is expected to keep two.
            demo.AddPageLayouts();
            PublishingWeb root = PublishingWeb.GetPublishingWeb(demo.Site.RootWeb);
            new CLF20DeploymentPackEventReceiver().FeatureActivated(DemoFarm.Properties(demo.Site, "CLF20DeploymentPack"));
            Assert.Equal(new[] { "CLF20Standard.aspx", "CLF20News.aspx" }, root.GetAvailablePageLayouts().Select(l => l.Name));

            // Removing the CLF20PageLayout content type and making all layouts available again
            // sets up the failure case: activation throws ArgumentException and all three layouts
            // stay available.
            demo.Site.RootWeb.ContentTypes.RemoveAll(c => c.Name == "CLF20PageLayout");
            root.SetAvailablePageLayouts(demo.Site.PageLayouts.ToArray(), true);
            Assert.Throws<ArgumentException>(() => new CLF20DeploymentPackEventReceiver().FeatureActivated(DemoFarm.Properties(demo.Site, "CLF20DeploymentPack")));
            Assert.Equal(3, root.GetAvailablePageLayouts().Length);
        }

        [Fact]
        public void LorveLixActivationPointsEveryWebAtLantadorMasterAndCopiesFiles()
        {
            foreach (string folder in new[] { "App_Browsers", "JavaScript", "CSS" }) DemoFarm.LayFeatureFile("LorveLix", folder, folder + ".file");
            // IEMenu6.css is expected under CSS/BrowserSpecific while the other CSS file stays in
            // CSS, so activation places this one file apart.
            DemoFarm.LayFeatureFile("LorveLix", "CSS", "IEMenu6.css");
            // A non-default master on the root shows that activation saves each web's current
            // value into OldMasterUrl.
            demo.Site.RootWeb.MasterUrl = "/sites/a/_catalogs/masterpage/custom.master";

            new LorveLix.FeatureReceiver().FeatureActivated(DemoFarm.Properties(demo.Site, "LorveLix"));

            // Webs[0].Webs[0] is two levels below the root, so the assertions prove activation
            // walks the whole tree of webs.
            SPWeb section = demo.Site.RootWeb.Webs[0].Webs[0];
            foreach (SPWeb web in new[] { demo.Site.RootWeb, section })
            {
                Assert.Equal("/sites/a/_catalogs/masterpage/Lantador.master", web.MasterUrl);
                Assert.Equal("/sites/a/_catalogs/masterpage/Lantador.master", web.CustomMasterUrl);
            }
            Assert.Equal("/sites/a/_catalogs/masterpage/custom.master", demo.Site.RootWeb.AllProperties["OldMasterUrl"]);
            // The section still had the default master, so that is what its OldCustomMasterUrl
            // holds.
            Assert.Equal("/sites/a/_catalogs/masterpage/default.master", section.AllProperties["OldCustomMasterUrl"]);
            // Exactly one modification is applied, and it sets the trust level to WSS_Medium.
            SPWebConfigModification trust = Assert.Single(demo.WebApp.AppliedWebConfigModifications);
            Assert.Equal("WSS_Medium", trust.Value);
            Assert.Equal(new[] { "App_Browsers/App_Browsers.file", "CSS/BrowserSpecific/IEMenu6.css", "CSS/CSS.file", "JavaScript/JavaScript.file" }, ZoneFiles(SPUrlZone.Internet));

            // A second activation must not add a duplicate trust modification.
            new LorveLix.FeatureReceiver().FeatureActivated(DemoFarm.Properties(demo.Site, "LorveLix"));
            Assert.Single(demo.WebApp.WebConfigModifications);
        }

        [Fact]
        public void LorveLixDeactivationRestoresSavedMastersOrFallsBackToDefaultMaster()
        {
            LorveLix.FeatureReceiver receiver = new LorveLix.FeatureReceiver();
            SPFeatureReceiverProperties properties = DemoFarm.Properties(demo.Site, "LorveLix");
            SPWeb root = demo.Site.RootWeb, english = root.Webs[0], section = english.Webs[0], francais = root.Webs[1];
            foreach (string folder in new[] { "App_Browsers", "JavaScript", "CSS" }) DemoFarm.LayFeatureFile("LorveLix", folder, folder + ".file");
            root.MasterUrl = "/sites/a/_catalogs/masterpage/custom.master";
            // Registering custom.master as an existing file lets the root's saved master be
            // restored.
            demo.Site.Files.Add(root.MasterUrl);
            receiver.FeatureActivated(properties);
            // foreign.master lies outside the site collection, so Exists throws; missing.master is
            // inside it but not in Files; the section has no saved values. All three webs must end
            // at default.master.
            english.AllProperties["OldMasterUrl"] = "/sites/b/_catalogs/masterpage/foreign.master";
            francais.AllProperties["OldMasterUrl"] = "/sites/a/_catalogs/masterpage/missing.master";
            section.AllProperties.Clear();

            receiver.FeatureDeactivating(properties);

            Assert.Equal("/sites/a/_catalogs/masterpage/custom.master", root.MasterUrl);
            // The root's CustomMasterUrl was saved as default.master at activation, so that is
            // what comes back.
            Assert.Equal("/sites/a/_catalogs/masterpage/default.master", root.CustomMasterUrl);
            Assert.Equal("/sites/a/_catalogs/masterpage/default.master", english.MasterUrl);
            Assert.Equal("/sites/a/_catalogs/masterpage/default.master", francais.MasterUrl);
            Assert.Equal("/sites/a/_catalogs/masterpage/default.master", section.MasterUrl);
            Assert.Equal("/sites/a/_catalogs/masterpage/default.master", section.CustomMasterUrl);
            // Deactivation removes the saved properties, and it removes and applies away the trust
            // modification.
            Assert.Empty(root.AllProperties);
            Assert.Empty(english.AllProperties);
            Assert.Empty(demo.WebApp.WebConfigModifications);
            Assert.Empty(demo.WebApp.AppliedWebConfigModifications);
        }
    }
}
