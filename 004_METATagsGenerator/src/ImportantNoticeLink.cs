/*
 * Writes one "Important Notices" or "Avis importants" link, chosen by the session's "Lang" value.
 * The link target comes from the default value of the current publishing page item's
 * "important.notice" field. That value may hold a single URL or an English and French pair
 * separated by a comma. When there is no publishing page, list item or field, the link points to
 * "#" instead. Any exception is logged, and in that case nothing is written.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;

namespace METATagsGenerator
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:ImportantNoticeLink runat=server></{0}:ImportantNoticeLink>")]
    public class ImportantNoticeLink: WebControl
    {
        protected override void Render(HtmlTextWriter output)
        {
            string sImportantNoticeLink = string.Empty;

            try
            {
                SPContext _siteContext = SPContext.Current;
                // A failure here is caught by the outer handler, which means no link is rendered
                // at all.
                PublishingPage publishingPage = PublishingPage.GetPublishingPage(_siteContext.ListItem);
                Logger.WriteLog("In IL1");
                if (publishingPage != null)
                {
                    if (publishingPage.ListItem != null)
                    {
                        Logger.WriteLog("In IL2");
                        SPField fieldImportantNotice = null;
                        // The field indexer throws when the field is missing. Catching that
                        // locally keeps the "#" fallback link reachable.
                        try
                        {
                            fieldImportantNotice = publishingPage.ListItem.Fields["important.notice"];
                        }
                        catch (Exception ex)
                        { 
                            Logger.WriteLog("In ImportantNoticeLink.Render(): " + ex.Message);
                            Logger.WriteLog("In ImportantNoticeLink.Render(): We can ignore the above exception.");
                        }
                        
                        if (fieldImportantNotice != null)
                        {
                            Logger.WriteLog("In IL3");
                            // This reads the column's default value, not the value stored on the
                            // page item.
                            string sURL = fieldImportantNotice.DefaultValue;
                            if (sURL != null)
                            {
                                sURL = sURL.Trim();
                                Logger.WriteLog("Default value of 'important.notice' is:" + sURL); // Dump value
                            }
                            else
                            {
                                sURL = string.Empty;
                            }

                            string sURL_EN = string.Empty;
                            string sURL_FR = string.Empty;
                            // Example: "a,b" gives English "a" and French "b". In "a,b,c" the "c"
                            // is ignored. "a," gives an empty French URL. Parts are not trimmed,
                            // so a space after the comma stays in the French URL.
                            if (sURL.IndexOf(",") > -1)
                            {
                                string[] sURLs = sURL.Split(',');

                                sURL_EN = sURLs[0];
                                sURL_FR = sURLs[1];
                            }
                            else
                            {
                                sURL_EN = sURL;
                                sURL_FR = sURL;
                            }

                            // Both URLs are attribute-encoded here because they are inserted
                            // straight into the href.
                            sURL_EN = HttpUtility.HtmlAttributeEncode(sURL_EN);
                            sURL_FR = HttpUtility.HtmlAttributeEncode(sURL_FR);

                            if (this.Page.Session["Lang"] != null)
                            {
                                // Only "en", compared case-insensitively, selects English. Any
                                // other value selects French, and a missing session value falls
                                // through to English.
                                string sCurrentLang = this.Page.Session["Lang"].ToString().ToUpper();
                                if (sCurrentLang.Equals("EN"))
                                {
                                    sImportantNoticeLink = "<a href=\"" + sURL_EN + "\">";
                                    sImportantNoticeLink += "Important Notices</a>";
                                }
                                else
                                {
                                    sImportantNoticeLink = "<a href=\"" + sURL_FR + "\">";
                                    sImportantNoticeLink += "Avis importants</a>";
                                }
                            }
                            else
                            {
                                //English version has the ANCHOR tag
                                sImportantNoticeLink = "<a href=\"" + sURL_EN + "\">";
                                sImportantNoticeLink += "Important Notices</a>";
                            
                            }


                        }//end if (fieldImportantNotice != null)

                    }//end if (publishingPage.ListItem != null)
                    
                }//end if (publishingPage != null)
                Logger.WriteLog("In IL4");
                // The link is empty only when the field was never found. A field with an empty
                // default value still yields href="" rather than "#".
                if (sImportantNoticeLink.Length < 1)
                {
                    if (this.Page.Session["Lang"] != null)
                    {
                        string sCurrentLang = this.Page.Session["Lang"].ToString().ToUpper();
                        if (sCurrentLang.Equals("EN"))
                        {
                            sImportantNoticeLink = "<a href=\"#\">Important Notices</a>";
                        }
                        else
                        {
                            sImportantNoticeLink = "<a href=\"#\">Avis importants</a>";
                        }
                    }
                    else
                    {
                        sImportantNoticeLink = "<a href=\"#\">Important Notices</a>";
                    }
                }//end if (sImportantNoticeLink.Length < 1)

                output.Write(sImportantNoticeLink);

                
            }
            catch (Exception ex)
            {
                Logger.WriteLog("In ImportantNoticeLink.Render(): " + ex.Message);
            }
        }//end method
    }//end class
}
