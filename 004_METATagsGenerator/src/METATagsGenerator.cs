/*
 * Emits Dublin Core style meta elements for the current publishing page. Render collects values
 * into a MetaTagData. Fields of the page's content type that belong to the group named by
 * METAGroupName supply the description, keywords, subject and creator, matched by field title with
 * an optional "meta_" prefix removed. The dc.creator field's default value then overrides the
 * creator, and the title and dates come from the page itself. Eight meta elements are then written
 * in a fixed order, with the language, and the part of a comma-separated creator, picked from
 * session "Lang". A failure is logged and output stops at that point.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Security.Permissions;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;

namespace METATagsGenerator
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:METATagsGenerator runat=server></{0}:METATagsGenerator>")]
    public class METATagsGenerator : WebControl
    {
        /// <summary>
        /// The default group is "META". The public property lets markup set a different group name.
        /// </summary>
        private string metaGroupName = "META";
        public String METAGroupName
        {
            get { return metaGroupName; }
            set { metaGroupName = value; }
        }
        
        protected override void Render(HtmlTextWriter output)
        {
            SPContext _siteContext = SPContext.Current;
            PublishingPage publishingPage = null;

            try
            {
                publishingPage = PublishingPage.GetPublishingPage(_siteContext.ListItem);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("In Render() of METATagsGenerator: " + ex.Message);
                return;
            }

            if (publishingPage != null)
            {
                try
                {
                    MetaTagData metaTagData = new MetaTagData();

                    var ct = publishingPage.ContentType;

                    foreach (SPField Field in ct.Fields)
                    {
                        // The group comparison is exact and case-sensitive.
                        if (!Field.Group.Equals(METAGroupName)) continue;  // We are interested in only these types of columns

                        // Fields with no value are skipped, so their tags keep MetaTagData's
                        // empty-string defaults.
                        if (publishingPage.ListItem[Field.InternalName] == null) continue;

                        string sKey = string.Empty;
                        
                        // Example: the title "META_Keywords" gives the key "Keywords", which is
                        // lowercased to match "keywords". Titles matching no case are ignored.
                        // When two fields map to the same key, the later field in content type
                        // order wins.
                        if (Field.Title.Length >= 5 && Field.Title.Substring(0, 5).ToLower().Equals("meta_"))
                            sKey = Field.Title.Substring(5);
                        else
                            sKey = Field.Title;

                        string sValue = publishingPage.ListItem[Field.InternalName].ToString();
                        
                        switch (sKey.ToLower())
                        {
                            case "dc.description":
                                metaTagData.DcDescription = sValue;
                                break;
                            case "keywords":
                                metaTagData.Keywords = sValue;
                                break;
                            case "dc.subject":
                                metaTagData.DcSubject = sValue;
                                break;
                            case "dc.creator":
                                metaTagData.DcCreator = sValue;
                                break;
                        }
                    }

                    if (publishingPage.ListItem != null)
                    {
                        // Read dc.creator meta value from the default value column.
                        SPField fieldDefVal = publishingPage.ListItem.Fields.ContainsField("dc.creator") ? publishingPage.ListItem.Fields["dc.creator"] : null;
                        if (fieldDefVal != null)
                        {
                            string sDefVal = fieldDefVal.DefaultValue;
                            if (sDefVal != null)
                            {
                                metaTagData.DcCreator = sDefVal.Trim();
                                Logger.WriteLog("Default value of 'dc.creator' is:" + sDefVal); // Dump value
                            }

                        }
                    }

                    metaTagData.DcTitle = publishingPage.Title.Trim();

                    // Both dates use the yyyy-MM-dd form to match the W3CDTF scheme attribute
                    // written below.
                    metaTagData.DctermsModified = publishingPage.LastModifiedDate.ToString("yyyy-MM-dd");

                    metaTagData.DctermsIssued = publishingPage.CreatedDate.ToString("yyyy-MM-dd");

                    output.Write("<meta");
                    output.WriteAttribute("name", "dc.description");
                    // Passing true HTML-encodes the content. The date and language values are
                    // written without encoding because they are built here from known formats.
                    output.WriteAttribute("content", metaTagData.DcDescription, true);
                    output.Write(">\r\n\t");

                    output.Write("<meta");
                    output.WriteAttribute("name", "keywords");
                    output.WriteAttribute("content", metaTagData.Keywords, true);
                    output.Write(">\r\n\t");

                    output.Write("<meta");
                    output.WriteAttribute("name", "dc.title");
                    output.WriteAttribute("content", metaTagData.DcTitle, true);
                    output.Write(">\r\n\t");

                    output.Write("<meta");
                    output.WriteAttribute("name", "dcterms.modified");
                    output.WriteAttribute("scheme", "W3CDTF");
                    output.WriteAttribute("content", metaTagData.DctermsModified);
                    output.Write(">\r\n\t");

                    output.Write("<meta");
                    output.WriteAttribute("name", "dcterms.issued");
                    output.WriteAttribute("scheme", "W3CDTF");
                    output.WriteAttribute("content", metaTagData.DctermsIssued);
                    output.Write(">\r\n\t");

                    output.Write("<meta");
                    output.WriteAttribute("name", "dc.subject");
                    output.WriteAttribute("content", metaTagData.DcSubject, true);
                    output.Write(">\r\n\t");

                    string sCurrentSiteLang = "EN";
                    if (this.Page.Session["Lang"] != null)
                        sCurrentSiteLang = this.Page.Session["Lang"].ToString();

                    output.Write("<meta");
                    output.WriteAttribute("name", "dc.language");
                    output.WriteAttribute("scheme", "ISO639-2/T");
                    // Only "en", compared case-insensitively, maps to "eng". Every other session
                    // value maps to "fra".
                    output.WriteAttribute("content", (sCurrentSiteLang.ToUpper().Equals("EN") ? "eng" : "fra"));
                    output.Write(">\r\n\t");

                    output.Write("<meta");
                    output.WriteAttribute("name", "dc.creator");

                    string sCreator = metaTagData.DcCreator.Trim();
                    // Example: "Dept A,Dept B" writes "Dept A" for English and "Dept B" otherwise.
                    // Parts are not trimmed, and anything after a second comma is ignored.
                    if (sCreator.IndexOf(",") > -1)
                    {
                        string[] sCreators = sCreator.Split(',');
                        output.WriteAttribute("content", (sCurrentSiteLang.ToUpper().Equals("EN") ? sCreators[0] : sCreators[1]), true);
                    }
                    else
                    {
                        output.WriteAttribute("content", metaTagData.DcCreator, true);
                    }

                    output.Write(">\r\n\t");
                    Logger.WriteLog("In 5");
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("In METATagsGenerator.Render(): " + ex.Message);
                }
            }
            
        }
    }

    /// <summary>
    /// Plain holder for the collected meta values. Every field starts as an empty string, so a tag
    /// with no source value is written with empty content rather than null.
    /// </summary>
    public class MetaTagData
    {
        #region Members
        private string _DcDescription = string.Empty;
        private string _Keywords = string.Empty;
        private string _DcTitle = string.Empty;
        private string _DctermsIssued = string.Empty;
        private string _DctermsModified = string.Empty;
        private string _DcSubject = string.Empty;
        private string _DcLanguage = string.Empty;
        private string _DcCreator = string.Empty;
        #endregion

        #region Attributes
        public string DcDescription { get { return _DcDescription; } set { _DcDescription = value; } }
        public string Keywords { get { return _Keywords; } set { _Keywords = value; } }
        public string DcTitle { get { return _DcTitle; } set { _DcTitle = value; } }
        public string DctermsIssued { get { return _DctermsIssued; } set { _DctermsIssued = value; } }
        public string DctermsModified { get { return _DctermsModified; } set { _DctermsModified = value; } }
        public string DcSubject { get { return _DcSubject; } set { _DcSubject = value; } }
        public string DcLanguage { get { return _DcLanguage; } set { _DcLanguage = value; } }
        public string DcCreator { get { return _DcCreator; } set { _DcCreator = value; } }
        #endregion

    }

}
