/*
 * Registers farm-wide web.config changes when the feature is installed, and limits the root web's
 * available page layouts when it is activated on a site collection. The install path adds two
 * PageParserPath entries that let two master pages run server-side script, and sets the trust
 * level to Full. On activation, the site and its root web are stored in instance fields before the
 * layout step runs under elevated privileges. That step reads those fields, so they must be set
 * first.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Administration;
using System.Web.Configuration;
using System.Web;

namespace Lantador.CLF20DeploymentPack.Features.CLF20DeploymentPack
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("b80c3452-7636-4f0e-be95-5e6d426132f0")]
    public class CLF20DeploymentPackEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// These fields carry the site and web into AddCustomPageLayoutToAvailablePageLayouts,
        /// which takes no parameters because it serves as the elevated delegate.
        /// </summary>
        private SPWeb web = null;
        private SPSite rootSite = null;
        
        /// <summary>
        /// Runs when the feature is activated on a site collection; the Parent cast assumes site
        /// scope. Any exception is rethrown, so a missing content type fails activation with
        /// layouts unchanged.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                rootSite = (SPSite)properties.Feature.Parent;
                web = rootSite.RootWeb;
                // The fields are assigned on the two lines above so the delegate sees them;
                // reversing the order would leave them null inside the delegate.
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(AddCustomPageLayoutToAvailablePageLayouts));
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Each modification is tagged with this class's full name as Owner. EnsureChildNode adds a
        /// node only when no node matches the Name XPath, so running this again does not duplicate
        /// entries.
        /// </summary>
        public void ModifyWebconfig()
        {
            SPWebService service = SPWebService.ContentService;
            SPWebConfigModification modification1 = new SPWebConfigModification()
            {
                Path = "configuration/SharePoint/SafeMode/PageParserPaths",
                Name = "PageParserPath[@VirtualPath='/_catalogs/masterpage/CLF20Eng.master'][@CompilationMode='Always'][@AllowServerSideScript='true']",
                Sequence = 0,
                Owner = typeof(CLF20DeploymentPackEventReceiver).FullName,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = "<PageParserPath VirtualPath='/_catalogs/masterpage/CLF20Eng.master' CompilationMode='Always' AllowServerSideScript='true' />"
            };

            service.WebConfigModifications.Add(modification1);

            SPWebConfigModification modification2 = new SPWebConfigModification()
            {
                Path = "configuration/SharePoint/SafeMode/PageParserPaths",
                Name = "PageParserPath[@VirtualPath='/_catalogs/masterpage/CLF20Fra.master'][@CompilationMode='Always'][@AllowServerSideScript='true']",
                Sequence = 1,
                Owner = typeof(CLF20DeploymentPackEventReceiver).FullName,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = "<PageParserPath VirtualPath='/_catalogs/masterpage/CLF20Fra.master' CompilationMode='Always' AllowServerSideScript='true' />"

            };

            service.WebConfigModifications.Add(modification2);

            // This constructor takes the attribute name first and the element path second;
            // EnsureAttribute sets the trust element's level attribute.
            SPWebConfigModification modification3 = new SPWebConfigModification("level", "configuration/system.web/trust");
            modification3.Value = "Full";
            modification3.Sequence = 2;
            modification3.Owner = typeof(CLF20DeploymentPackEventReceiver).FullName;
            modification3.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;            
            service.WebConfigModifications.Add(modification3);
            
            // Update stores the added modifications on the content service, and
            // ApplyWebConfigModifications then pushes them out to the web.config files.
            service.Update();
            service.ApplyWebConfigModifications();
        }


        public void AddCustomPageLayoutToAvailablePageLayouts()
        {
            PublishingWeb pWeb = PublishingWeb.GetPublishingWeb(web);
            PublishingSite pSite = new PublishingSite(rootSite);
            
            // The content type is looked up by name, and the indexer returns null when it is
            // absent, hence the check below.
            SPContentType contentType = pSite.ContentTypes["CLF20PageLayout"];

            if (contentType == null)
            {
                throw new ArgumentException(
                    "The SPContentTypeId did not match an SPContentType in the SPSite.RootWeb",
                    "associatedContentTypeId");
            }

            PageLayoutCollection layoutsForContentType = pSite.GetPageLayouts(contentType, true);
            // Passing true also resets subsites to inherit this list; Update then saves the
            // change.
            pWeb.SetAvailablePageLayouts(layoutsForContentType.ToArray(), true);
            pWeb.Update();
        }


        /// <summary>
        /// This runs when the feature is installed rather than on each activation, so the
        /// web.config changes are made once per install.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            ModifyWebconfig(); 
        }

    }
}
