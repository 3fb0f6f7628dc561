// Stand-in for SharePoint: publishing pages, webs and sites, page layouts, variations and the
// navigation site map provider, held in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint.Publishing
{
    /// <summary>A publishing page read from its item's Title, Modified and Created columns.</summary>
    public class PublishingPage
    {
        private PublishingPage(SPListItem item)
        {
            ListItem = item;
        }

        public static PublishingPage GetPublishingPage(SPListItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            return new PublishingPage(item);
        }

        public SPListItem ListItem { get; private set; }

        public SPContentType ContentType
        {
            get { return ListItem.ContentType; }
        }

        public string Title
        {
            get { return (string)ListItem["Title"]; }
        }

        public DateTime LastModifiedDate
        {
            get { return (DateTime)ListItem["Modified"]; }
        }

        public DateTime CreatedDate
        {
            get { return (DateTime)ListItem["Created"]; }
        }
    }

    /// <summary>One publishing web per web, holding the page layouts the web offers.</summary>
    public class PublishingWeb
    {
        private static readonly Dictionary<SPWeb, PublishingWeb> webs = new Dictionary<SPWeb, PublishingWeb>();
        private PageLayout[] availablePageLayouts = new PageLayout[0];

        private PublishingWeb(SPWeb web)
        {
            Web = web;
        }

        public static PublishingWeb GetPublishingWeb(SPWeb web)
        {
            lock (webs)
            {
                PublishingWeb publishingWeb;
                if (!webs.TryGetValue(web, out publishingWeb))
                    webs[web] = publishingWeb = new PublishingWeb(web);
                return publishingWeb;
            }
        }

        public SPWeb Web { get; private set; }

        public PageLayout[] GetAvailablePageLayouts()
        {
            return availablePageLayouts;
        }

        public void SetAvailablePageLayouts(PageLayout[] pageLayouts, bool resetAllSubsitesToInherit)
        {
            availablePageLayouts = pageLayouts;
        }

        public void Update()
        {
            Web.Update();
        }
    }

    public class PublishingSite
    {
        private readonly SPSite site;

        public PublishingSite(SPSite site)
        {
            this.site = site;
        }

        public SPContentTypeCollection ContentTypes
        {
            get { return site.RootWeb.ContentTypes; }
        }

        /// <summary>The layouts of this content type and, when asked, of the content types that inherit from it.</summary>
        public PageLayoutCollection GetPageLayouts(SPContentType associatedContentType, bool includeInheritedContentTypes)
        {
            PageLayoutCollection layouts = new PageLayoutCollection();
            foreach (PageLayout layout in site.PageLayouts)
            {
                for (SPContentType ct = layout.AssociatedContentType; ct != null; ct = includeInheritedContentTypes ? ct.Parent : null)
                {
                    if (ct == associatedContentType)
                    {
                        layouts.Add(layout);
                        break;
                    }
                }
            }
            return layouts;
        }
    }

    public class PageLayout
    {
        public PageLayout(string name, SPContentType associatedContentType)
        {
            Name = name;
            AssociatedContentType = associatedContentType;
        }

        public string Name { get; private set; }
        public SPContentType AssociatedContentType { get; private set; }
    }

    public class PageLayoutCollection : List<PageLayout>
    {
    }

    public class Variations
    {
        public Variations(params VariationLabel[] labels)
        {
            UserAccessibleLabels = new ReadOnlyCollection<VariationLabel>(labels);
        }

        public static Variations Current { get; set; }

        public ReadOnlyCollection<VariationLabel> UserAccessibleLabels { get; private set; }
    }

    public class VariationLabel
    {
        public string Title { get; set; }
        public string DisplayName { get; set; }
        public string TopWebUrl { get; set; }
        public bool IsSource { get; set; }
    }
}

namespace Microsoft.SharePoint.Publishing.Navigation
{
    /// <summary>A site map of nodes that the host adds; a URL is found without its query string.</summary>
    public class PortalSiteMapProvider : StaticSiteMapProvider
    {
        private SiteMapNode root;

        public static SiteMapProvider CurrentNavSiteMapProviderNoEncode { get; set; }

        /// <summary>Adds a node under <paramref name="parent"/>, or as the root when parent is null.</summary>
        public void Add(SiteMapNode node, SiteMapNode parent)
        {
            if (parent == null) root = node;
            AddNode(node, parent);
        }

        public override SiteMapNode FindSiteMapNode(string rawUrl)
        {
            return base.FindSiteMapNode(rawUrl.Split('?')[0]);
        }

        public override SiteMapNode BuildSiteMap()
        {
            return root;
        }

        protected override SiteMapNode GetRootNodeCore()
        {
            return root;
        }
    }
}

namespace Microsoft.SharePoint.Publishing.Administration
{
    /// <summary>Stand-in: lets the parts' using line resolve; nothing calls into this namespace.</summary>
    public class ContentDeploymentJob { }
}
