/*
 * Renders a breadcrumb trail for the current page as HTML spans. Render first reads the variation
 * labels the user can reach, storing the source label's title, display name and top URL in the
 * English fields and any other label's in the French fields. It then builds the trail into a
 * Literal and writes that Literal's text. The trail is built by walking from the site map node
 * matching the request's raw URL up through its parents and prepending each one, so the node
 * nearest the root ends up first. Exceptions are logged rather than thrown.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using System.Security.Permissions;
using System.Collections.ObjectModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;

namespace METATagsGenerator
{
    public class CLF20SiteMap : WebControl
    {
        /// <summary>
        /// Holds the trail markup as it accumulates during the traversal. Render replaces it before
        /// each traversal, so no text carries over from an earlier render.
        /// </summary>
        private Literal ltrtraverse = null;
        /// <summary>
        /// These label and name defaults apply only when no variation label overwrites them in
        /// Render.
        /// </summary>
        private string _sVariationLabel_Eng = "Eng";
        private string _sVariationLabel_Fra = "Fra";
        private string _sVariationName_Eng = "English";
        /// <summary>
        /// The default French name is stored with an HTML entity. A plain node title would never
        /// equal it, which is why the traversal also compares titles against the literal
        /// "Français".
        /// </summary>
        private string _sVariationName_Fra = "Fran&ccedil;ais";

        private string _sLabelUrl_Eng = string.Empty;
        private string _sLabelUrl_Fra = string.Empty;

        protected override void Render(HtmlTextWriter output)
        {

            try
            {
                ReadOnlyCollection<VariationLabel> vlCols = Variations.Current.UserAccessibleLabels;
                foreach (VariationLabel vl in vlCols)
                {
                    // The source label fills the English fields and every other label fills the
                    // French ones. With more than one non-source label, the last one in the
                    // collection wins.
                    if (vl.IsSource)
                    {
                        this._sVariationLabel_Eng = vl.Title;
                        this._sVariationName_Eng = vl.DisplayName;
                        this._sLabelUrl_Eng = vl.TopWebUrl;
                    }
                    else
                    {
                        this._sVariationLabel_Fra = vl.Title;
                        this._sVariationName_Fra = vl.DisplayName;
                        this._sLabelUrl_Fra = vl.TopWebUrl;
                    }
                }

                // A fresh, empty Literal matters because the traversal treats empty text as "no
                // node rendered yet".
                this.ltrtraverse = new Literal();
                this.initiateRecurrsiveTraversal();

                output.Write(this.ltrtraverse.Text);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("In Render() of METATagsGenerator.CLF20SiteMap: " + ex.Message);
            }
        }

        private string getCurrentLabelUrl(Uri currentUri)
        {
            string sCurrentLabel = this._sLabelUrl_Eng; // Defaulting to ENGLISH
            Logger.WriteLog("'this._sLabelUrl_Eng' In getCurrentLabelUrl() of METATagsGenerator.CLF20SiteMap: " + sCurrentLabel);

            try
            {
                Logger.WriteLog("'this._sLabelUrl_Fra' In getCurrentLabelUrl() of METATagsGenerator.CLF20SiteMap: " + this._sLabelUrl_Fra);
                Uri oUri = new Uri(this._sLabelUrl_Fra);

                if (currentUri.LocalPath.Contains(oUri.LocalPath))
                {
                    sCurrentLabel = this._sLabelUrl_Fra;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("In getCurrentLabelUrl() of METATagsGenerator.CLF20SiteMap: " + ex.Message);
            }

            return sCurrentLabel;
        }

        protected void initiateRecurrsiveTraversal()
        {
            try
            {
                // The context site and web are captured outside the elevated delegate. Inside it
                // they are reopened by ID, so the reopened objects carry elevated rights. The
                // using blocks dispose only these reopened copies.
                SPSite siteCol = SPContext.Current.Site;
                SPWeb currentWeb = SPContext.Current.Web;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite oSite = new SPSite(siteCol.ID))
                    {
                        using (SPWeb site = oSite.OpenWeb(currentWeb.ID))
                        {
                            PublishingWeb publishingWeb = PublishingWeb.GetPublishingWeb(site);
                            // RawUrl is the path plus query string as requested. If no node
                            // matches it, the method logs and returns from the delegate, and the
                            // trail stays empty.
                            string currentUrl = base.Page.Request.RawUrl;
                            SiteMapProvider prv = PortalSiteMapProvider.CurrentNavSiteMapProviderNoEncode;

                            // Find the current node
                            SiteMapNode baseNode = prv.FindSiteMapNode(currentUrl);
                            if (baseNode == null)
                            {
                                Logger.WriteLog("Current SiteMapNode is null!");
                                return;
                            }

                            SiteMapNode currentNode = baseNode;

                            // The counter starts at 1 and is incremented before any work. On the
                            // 20th node it reaches 21 and the break fires, so at most 20 nodes are
                            // visited.
                            int iRecLvlCount = 1;

                            // while condition for recursive traversal of site map
                            while (currentNode != null)
                            {
                                iRecLvlCount++;
                                // A node without a parent (the provider's root) is never shown,
                                // but the walk still moves past it and ends.
                                if (currentNode.ParentNode != null)
                                {
                                    string sUrl = string.Empty;

                                    // Check if the current node is the home node (Eng or Fra)
                                    if (currentNode.Title.Trim().ToLower().Equals(this._sVariationName_Eng.ToLower()))
                                    {
                                        sUrl = this.CreateLink(currentNode.Url, "Home");
                                    }
                                    else if (currentNode.Title.Trim().ToLower().Equals(this._sVariationName_Fra.ToLower()) ||
                                         currentNode.Title.Trim().ToLower().Equals("Français".ToLower()))
                                    {
                                        sUrl = this.CreateLink(currentNode.Url, "Accueil");
                                    }
                                    else
                                    {
                                        // An empty trail means this is the first displayable node,
                                        // normally the current page. It is shown as unlinked text,
                                        // and every later ancestor becomes a link.
                                        if (this.ltrtraverse.Text.Trim().Length > 0)
                                        {
                                            sUrl = this.CreateLink(currentNode.Url, currentNode.Title.Trim());
                                        }
                                        else
                                        {
                                            sUrl = "<span>" + HttpUtility.HtmlEncode(currentNode.Title.Trim()) + "</span>";
                                        }
                                    }

                                    // New items are prepended with a separator. Example: walking
                                    // up from "Reports" to "Services" to "English" produces Home >
                                    // Services > Reports.
                                    if (this.ltrtraverse.Text.Trim().Length > 0)
                                    {
                                        this.ltrtraverse.Text = sUrl + "<span> &gt; </span>" + this.ltrtraverse.Text;
                                    }
                                    else
                                    {
                                        this.ltrtraverse.Text = sUrl;
                                    }
                                }
                                currentNode = currentNode.ParentNode;

                                if (iRecLvlCount > 20) break; // preventing infinite recurssion
                            }

                        }//end using site
                    }//end using oSite
                });//end delegate

            }
            catch (Exception ex)     
            {
                Logger.WriteLog("In initiateRecurrsiveTraversal() of METATagsGenerator.CLF20SiteMap: " + ex.Message);
            }
            
        }//end method

       
        /// <summary>
        /// The URL is attribute-encoded and the text is HTML-encoded, so titles containing markup
        /// characters render as text.
        /// </summary>
        private string CreateLink(string sUrl, string sText)
        {
            return "<span><a class=\"ms-sitemapdirectional\" href=\"" + HttpUtility.HtmlAttributeEncode(sUrl) + "\">" + HttpUtility.HtmlEncode(sText) + "</a></span>";
        }

    }//end class
}//end namespace
