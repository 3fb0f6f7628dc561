/*
 * Renders a SharePoint web part that turns one list of the current web, seen through one named
 * view, into an HTML table. RenderWebPart renders child controls, then RollupSites builds all
 * markup into the shared strContent field, which is then written out. The header pass stores each
 * view field's display title in splist, and every item row walks that array, choosing a cell form
 * by title: links for Name, URL and user columns, icons for Type, Recurrence and Attachments,
 * encoded text otherwise. With an empty list name RollupSites leaves strContent untouched.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Xml.Serialization;

using System.ComponentModel;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace LorveLix
{
    [XmlRoot(Namespace = "LorveLix")]
    public class ListRollup : Microsoft.SharePoint.WebPartPages.WebPart
    {
        public ListRollup() { }

        #region Web Part Controls and Functionality
        private string text = "";

        /// <summary>
        /// Stored per user, so each user can point the part at a different list; the value is the
        /// key into the current web's list collection.
        /// </summary>
        [Browsable(true),
        Category("Miscellaneous"),
        DefaultValue(""),
        WebPartStorage(Storage.Personal),
        FriendlyName("List Name"),
        Description("List Name")]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        // ViewName
        private string viewName = "";

        /// <summary>
        /// Chooses the view that supplies both the columns and the items; an empty value gives a
        /// table with no header and no rows.
        /// </summary>
        [Browsable(true),
        Category("Miscellaneous"),
        DefaultValue(""),
        WebPartStorage(Storage.Personal),
        FriendlyName("View Name"),
        Description("View Name")]

        public string ViewName
        {
            get { return viewName; }

            set { viewName = value; }
        }
        /// <summary>
        /// Carries the table markup from RollupSites to the write in RenderWebPart; a non-empty
        /// list name resets it before building.
        /// </summary>
        private string strContent = "";

        protected override void RenderWebPart(HtmlTextWriter output)
        {
            RenderChildren(output);
            // Must run before the write, since the write outputs whatever strContent holds at that
            // moment.
            RollupSites();
            output.Write(strContent);
        }



        private void RollupSites()
        {
            // The 20 slots matter only when no view is given; otherwise the array is replaced by
            // one sized to the view's field count.
            string[] splist = new string[20];
            Int16 sp;
            sp = 0;

            if (Text != "")
            {

                SPWeb bweb = Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(Context);
                strContent = "<table width='100%'  dir='ltr' summary='this is a list table'>";

                if (ViewName != "")
                {
                    try
                    {
                        SPList listC = bweb.Lists[Text];
                        SPView lsView = listC.Views[ViewName];

                        SPListItemCollection collListItems = listC.GetItems(lsView);
                        SPViewFieldCollection collViewFields = lsView.ViewFields;
                        System.Collections.Specialized.StringCollection listFields = collViewFields.ToStringCollection();
                        // A slot stays null when no list field matches its view field, and that
                        // column is then skipped in every row.
                        splist = new string[listFields.Count];
                        strContent = strContent + "<tr>";
                        foreach (string oViewField in listFields)
                        {
                            foreach (SPField f in listC.Fields)
                            {
                                // View fields are matched by internal name but shown by display
                                // title; sp counts filled slots, so headers keep view order.
                                if (oViewField == f.InternalName)
                                {
                                    strContent = strContent + "<th id='" + SPHttpUtility.HtmlEncode(f.Title.ToString()) + "'>" + SPHttpUtility.HtmlEncode(f.Title.ToString()) + "</th>";
                                    splist[sp] = f.Title.ToString();
                                    sp++;
                                    break;
                                }
                            }
                        }

                        strContent = strContent + "</tr><tbody>";
                        foreach (SPListItem listItem in collListItems)
                        {
                            strContent = strContent + "<tr>";
                            for (Int16 i = 0; i < splist.Length; i++)
                            {
                                try
                                {
                                    // Cell form is picked by display title. Name links to web URL,
                                    // list title and value joined by slashes. User columns split a
                                    // value such as "7;#Admin" at '#': IndexOf gives 2,
                                    // Substring(0, 1) gives "7" as the ID and Substring(3) gives
                                    // "Admin" as the text. URL reads URLwMenu, taking text before
                                    // the first comma as the link and text after it as the label.
                                    // Any exception here falls to the catch, which writes an empty
                                    // cell.
                                    if (splist[i].ToString() == "Name")
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'><a href = '" + SPHttpUtility.HtmlUrlAttributeEncode(bweb.Url + "/" + listC.Title + "/" + listItem[splist[i]].ToString()) + "'>" + SPHttpUtility.HtmlEncode(listItem[splist[i]].ToString()) + "</a></td>";
                                    else if (splist[i].ToString() == "Type")
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'><Img Src= '" + getDocIconUrl(listItem[splist[i]].ToString()) + "'></Img></td>";
                                    else if ((splist[i].ToString() == "Modified By") || (splist[i].ToString() == "Created By"))
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'><a href = '/_layouts/userdisp.aspx?ID=" + SPHttpUtility.UrlKeyValueEncode(listItem[splist[i]].ToString().Substring(0, listItem[splist[i]].ToString().IndexOf('#') - 1)) + "'>" + SPHttpUtility.HtmlEncode(listItem[splist[i]].ToString().Substring(listItem[splist[i]].ToString().IndexOf('#') + 1)) + "</a></td>";
                                    else if ((splist[i].ToString() == "URL") )
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'><a href = '" + SPHttpUtility.HtmlUrlAttributeEncode(listItem["URLwMenu"].ToString().Substring(0, listItem["URLwMenu"].ToString().IndexOf(','))) + "'>" + SPHttpUtility.HtmlEncode(listItem["URLwMenu"].ToString().Substring(listItem["URLwMenu"].ToString().IndexOf(',') + 1)) + "</a></td>";
                                    else if ((splist[i].ToString() == "Recurrence"))
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'><Img Src= '/_layouts/images/recur.gif'></Img></td>";
                                    else if ((splist[i].ToString() == "Attachments"))
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'><Img Src= '/_layouts/images/attach.gif'></Img></td>";
                                    else
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i].ToString()) + "'>" + SPHttpUtility.HtmlEncode(listItem[splist[i]].ToString()) + "</td>";
                                }
                                catch
                                {
                                    // An empty or unreadable cell keeps its place under its header.
                                    if (splist[i] != null)
                                        strContent = strContent + "<td headers='" + SPHttpUtility.HtmlEncode(splist[i]) + "'></td>";
                                }
                            }
                            strContent = strContent + "</tr>";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure finding the list or view, or walking its items, appends the
                        // exception text as one row after whatever markup was already built.
                        strContent = strContent + "<tr><td>" + SPHttpUtility.HtmlEncode(ex.ToString()) + "</td></tr>";
                    }
                }

                // Runs for both branches, so a missing view name still yields a closed table.
                strContent = strContent + "</tbody></table>";

            }
        }

        /// <summary>
        /// Matches the Type value exactly and case-sensitively; any other value, such as "doc" or
        /// "DOCX", gets the generic icon.
        /// </summary>
        private string getDocIconUrl(string docExtension)
        {

            if (docExtension == "docx")
            {
                return "/_layouts/images/icdocx.gif";
            }
            else if (docExtension == "xlsx")
            {
                return "/_layouts/images/icxlsx.gif";
            }
            else if (docExtension == "pptx")
            {
                return "/_layouts/images/icpptx.gif";
            }
            else if (docExtension == "xml")
            {
                return "/_layouts/images/icxddoc.gif";
            }
            else { return "/_layouts/images/icgen.gif"; }
        }
        #endregion
    }
}
