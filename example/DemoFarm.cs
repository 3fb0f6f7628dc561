/*
 * Builds an in-memory SharePoint farm for the demo and its hosted page, then fills it on request.
 * The constructor replaces the process-wide statics SPFarm.Local and SPUtility.SetupPath, then
 * wires the web service, web application, zone folders, site and webs. AddPageLayouts and
 * AddPublishingPage then run on that instance, while the static helpers build receiver properties
 * and lay feature files without one. The farm is held in statics, so SharePoint lookups see the
 * latest DemoFarm built in the application domain.
 */
using System;
using System.IO;
using System.Web;
using CustomFiledType;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Utilities;

namespace Example
{
    /// <summary>
    /// A small stand-in farm, built as SharePoint would hold it: one web service, a web application
    /// with two IIS zones (folders under the root), the setup folder, and a site collection with
    /// webs two levels deep.
    /// </summary>
    public class DemoFarm
    {
        /// <summary>
        /// SetupPath is set first and SPFarm.Local is replaced. A second DemoFarm therefore hides
        /// the first one's web service and web application from static lookups such as
        /// SPWebService.ContentService.
        /// </summary>
        public DemoFarm(string root, string siteUrl)
        {
            Root = root;
            SPUtility.SetupPath = Path.Combine(root, "12");
            SPFarm.Local = new SPFarm();
            WebService = new SPWebService(SPFarm.Local);
            WebApp = new SPWebApplication(WebService, "SharePoint - 80");
            foreach (SPUrlZone zone in new[] { SPUrlZone.Default, SPUrlZone.Internet })
            {
                WebApp.IisSettings[zone] = new SPIisSettings(Directory.CreateDirectory(Path.Combine(root, "zones", zone.ToString())).FullName);
            }
            Site = new SPSite(WebApp, siteUrl);
            // Nothing here keeps these webs, so later code reaches them only through RootWeb.Webs.
            // English is created before Francais.
            new SPWeb(new SPWeb(Site.RootWeb, "English"), "Section");
            new SPWeb(Site.RootWeb, "Francais");
        }

        public string Root { get; private set; }
        public SPWebService WebService { get; private set; }
        public SPWebApplication WebApp { get; private set; }
        public SPSite Site { get; private set; }

        /// <summary>What SharePoint hands a receiver of a feature on <paramref name="parent"/>.</summary>
        public static SPFeatureReceiverProperties Properties(object parent, string displayName)
        {
            return new SPFeatureReceiverProperties
            {
                Feature = new SPFeature { Parent = parent },
                Definition = new SPFeatureDefinition { DisplayName = displayName }
            };
        }

        /// <summary>Lays a feature's file where the receivers read it: &lt;Template&gt;\FEATURES\&lt;name&gt;\ and the subfolder.</summary>
        public static void LayFeatureFile(string displayName, string subFolder, string fileName)
        {
            // string.Format ends the feature folder with a backslash so Path.Combine appends the
            // subfolder: LorveLix with CSS gives <Template>\FEATURES\LorveLix\CSS.
            string folder = Path.Combine(string.Format("{0}\\FEATURES\\{1}\\", SPUtility.GetGenericSetupPath("Template"), displayName), subFolder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), "/* " + fileName + " of " + displayName + " */");
        }

        /// <summary>Content type CLF20PageLayout, one that inherits from it and another, each with a page layout.</summary>
        public void AddPageLayouts()
        {
            // CLF20NewsPage has CLF20PageLayout as parent. PublishingSite.GetPageLayouts(clf,
            // true) walks each layout's parent chain and returns CLF20Standard.aspx and
            // CLF20News.aspx, while false returns only CLF20Standard.aspx. ArticlePage matches
            // neither.
            SPContentType clf = new SPContentType("CLF20PageLayout", null);
            SPContentType news = new SPContentType("CLF20NewsPage", clf);
            SPContentType article = new SPContentType("ArticlePage", null);
            Site.RootWeb.ContentTypes.AddRange(new[] { clf, news, article });
            Site.PageLayouts.Add(new PageLayout("CLF20Standard.aspx", clf));
            Site.PageLayouts.Add(new PageLayout("CLF20News.aspx", news));
            Site.PageLayouts.Add(new PageLayout("ArticleLeft.aspx", article));
            PublishingWeb.GetPublishingWeb(Site.RootWeb).SetAvailablePageLayouts(Site.PageLayouts.ToArray(), true);
        }

        /// <summary>
        /// The request's context: the publishing page Welcome in web English/Section, its META columns,
        /// the list Resources with view Summary, the variation labels and the navigation nodes.
        /// Adding navigation nodes needs HttpContext.Current.
        /// </summary>
        public void AddPublishingPage()
        {
            // Index 0 at each level takes the first sub-web the constructor created, English, and
            // then its Section. If Francais were created first, the page would go under Francais.
            SPWeb web = Site.RootWeb.Webs[0].Webs[0];
            SPContentType pageType = new SPContentType("CLF20 Article", null);
            pageType.Fields.AddRange(new[]
            {
                Field(pageType.Fields, "Title", null, null),
                Field(pageType.Fields, "MetaDescription", "meta_dc.description", "META"),
                Field(pageType.Fields, "MetaKeywords", "meta_keywords", "META"),
                Field(pageType.Fields, "DcSubject", "dc.subject", "META")
            });
            SPFieldCollection fields = new SPFieldCollection();
            fields.AddRange(pageType.Fields);
            fields.Add(Field(fields, "Modified", null, null));
            fields.Add(Field(fields, "Created", null, null));
            fields.Add(Field(fields, "dc.creator", null, null));
            // Count - 1 is the field added just above, so the two DefaultValues land on dc.creator
            // and important.notice.
            fields[fields.Count - 1].DefaultValue = "Government of Canada,Gouvernement du Canada";
            fields.Add(Field(fields, "important.notice", null, null));
            fields[fields.Count - 1].DefaultValue = " /en/notices.aspx,/fr/avis.aspx ";
            fields.Add(new XHtmlField(fields, "XHtml"));
            SPListItem page = new SPListItem(fields) { ContentType = pageType };
            // The indexer finds a field by internal name, then by title, and stores under the
            // internal name. meta_dc.description is MetaDescription's title and dc.subject is
            // DcSubject's, so both values land under MetaDescription and DcSubject.
            page["Title"] = " Welcome ";
            page["meta_dc.description"] = "Welcome page of the \"demo\" site";
            page["MetaKeywords"] = "demo, welcome";
            page["dc.subject"] = "Government information";
            page["Modified"] = new DateTime(2026, 11, 30, 16, 45, 0);
            page["Created"] = new DateTime(2026, 1, 15, 9, 0, 0);

            // The field order fixes the positions Item fills: Title, DocIcon, URLwMenu, Author,
            // Comments. The Summary view lists the same five internal names in another order.
            SPList list = new SPList("Resources");
            list.Fields.AddRange(new[]
            {
                Field(list.Fields, "Title", null, null),
                Field(list.Fields, "DocIcon", "Type", null),
                Field(list.Fields, "URLwMenu", "URL", null),
                Field(list.Fields, "Author", "Created By", null),
                Field(list.Fields, "Comments", "Notes", null)
            });
            SPView view = new SPView("Summary");
            view.ViewFields.AddRange(new[] { "Comments", "URLwMenu", "Author", "Title", "DocIcon" });
            list.Views.Add(view);
            // "docx" goes to DocIcon and the comma-separated link text to URLwMenu. The third
            // item's null Comments reads back the same as a value never set.
            list.Items.Add(Item(list.Fields, "Annual report", "docx", "http://localhost/docs/report.docx, Report", "1;#Jane Doe", "Published yearly"));
            list.Items.Add(Item(list.Fields, "Budget", "xlsx", "http://localhost/docs/budget.xlsx, Budget", "12;#John Roe", "Figures & tables"));
            list.Items.Add(Item(list.Fields, "Plan", "pptx", "http://localhost/docs/plan.pptx, Plan", "1;#Jane Doe", null));
            web.Lists.Add(list);

            SPContext.Current = new SPContext { Site = Site, Web = web, ListItem = page };
            Variations.Current = new Variations(
                new VariationLabel { Title = "Eng", DisplayName = "English", TopWebUrl = "http://localhost/English", IsSource = true },
                new VariationLabel { Title = "Fra", DisplayName = "Fran\u00e7ais", TopWebUrl = "http://localhost/Francais" });
            // The nodes form the chain root, English, Section, Welcome, and Add with a null parent
            // makes a node the root. The provider strips the query string before matching, so a
            // lookup of /Default.aspx?Lang=EN finds Welcome. StaticSiteMapProvider throws on a
            // second node with the same URL or key.
            PortalSiteMapProvider nav = new PortalSiteMapProvider();
            SiteMapNode rootNode = new SiteMapNode(nav, "root", "/", "Root");
            SiteMapNode english = new SiteMapNode(nav, "english", "/English/default.aspx", "English");
            SiteMapNode section = new SiteMapNode(nav, "section", "/English/Section/default.aspx", "Section");
            nav.Add(rootNode, null);
            nav.Add(english, rootNode);
            nav.Add(section, english);
            nav.Add(new SiteMapNode(nav, "page", "/Default.aspx", "Welcome"), section);
            PortalSiteMapProvider.CurrentNavSiteMapProviderNoEncode = nav;
        }

        private static SPField Field(SPFieldCollection fields, string internalName, string title, string group)
        {
            return new SPField(fields, internalName) { Title = title ?? internalName, Group = group ?? string.Empty };
        }

        /// <summary>
        /// Value i goes to fields[i]. Fewer values leave later columns reading null, and extra
        /// values make fields[i] throw ArgumentOutOfRangeException.
        /// </summary>
        private static SPListItem Item(SPFieldCollection fields, params object[] values)
        {
            SPListItem item = new SPListItem(fields);
            for (int i = 0; i < values.Length; i++) item[fields[i].InternalName] = values[i];
            return item;
        }
    }
}
