/*
 * Writes the current publishing page's last modified date as yyyy-MM-dd. It writes nothing when
 * the context item is not a publishing page, and when the lookup throws it logs the error and
 * writes nothing.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;

namespace METATagsGenerator
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:LastModifiedDate runat=server></{0}:LastModifiedDate>")]
    public class LastModifiedDate : WebControl
    {
        protected override void Render(HtmlTextWriter output)
        {
            SPContext _siteContext = SPContext.Current;
            PublishingPage publishingPage = null;

            try
            {
                // On an exception the method logs it and returns, leaving no output.
                publishingPage = PublishingPage.GetPublishingPage(_siteContext.ListItem);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("In Render() of LastModifiedDate: " + ex.Message);
                return;
            }

            if (publishingPage != null)
            {
                output.Write(publishingPage.LastModifiedDate.ToString("yyyy-MM-dd"));

            }//end if (publishingPage != null)
        }//end method
    }//end class
}//end namespace
