// Stand-in for SharePoint: site collections, webs, files and the request context, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        private static readonly Dictionary<Guid, SPSite> sites = new Dictionary<Guid, SPSite>();

        /// <summary>Creates a site collection at an absolute URL, with its root web.</summary>
        public SPSite(SPWebApplication webApplication, string url)
        {
            ID = Guid.NewGuid();
            WebApplication = webApplication;
            PageLayouts = new List<PageLayout>();
            Files = new HashSet<string>();
            RootWeb = new SPWeb(this, url);
            sites[ID] = this;
        }

        /// <summary>Opens the site collection that was created with this ID: the same root web and data.</summary>
        public SPSite(Guid id)
        {
            SPSite site = sites[id];
            ID = id;
            WebApplication = site.WebApplication;
            PageLayouts = site.PageLayouts;
            Files = site.Files;
            RootWeb = site.RootWeb;
        }

        public Guid ID { get; private set; }
        public SPWebApplication WebApplication { get; private set; }
        public SPWeb RootWeb { get; private set; }
        /// <summary>The page layouts of the master page gallery.</summary>
        public List<PageLayout> PageLayouts { get; private set; }
        /// <summary>Server-relative URLs of the documents the site collection holds.</summary>
        public HashSet<string> Files { get; private set; }

        public SPWeb OpenWeb(Guid id)
        {
            return Find(RootWeb, id);
        }

        private static SPWeb Find(SPWeb web, Guid id)
        {
            if (web.ID == id) return web;
            foreach (SPWeb subWeb in web.Webs)
            {
                SPWeb found = Find(subWeb, id);
                if (found != null) return found;
            }
            return null;
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string url)
        {
            ID = Guid.NewGuid();
            Site = site;
            Url = url.TrimEnd('/');
            ServerRelativeUrl = new Uri(url).AbsolutePath;
            string siteRoot = site.RootWeb == null ? ServerRelativeUrl : site.RootWeb.ServerRelativeUrl;
            MasterUrl = CustomMasterUrl = siteRoot.TrimEnd('/') + "/_catalogs/masterpage/default.master";
            Webs = new List<SPWeb>();
            AllProperties = new Hashtable();
            Lists = new SPListCollection();
            ContentTypes = new SPContentTypeCollection();
        }

        /// <summary>Creates a subweb named <paramref name="name"/> under <paramref name="parent"/>.</summary>
        public SPWeb(SPWeb parent, string name) : this(parent.Site, parent.Url + "/" + name)
        {
            parent.Webs.Add(this);
        }

        public Guid ID { get; private set; }
        public SPSite Site { get; private set; }
        public string Url { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public string MasterUrl { get; set; }
        public string CustomMasterUrl { get; set; }
        public List<SPWeb> Webs { get; private set; }
        public Hashtable AllProperties { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }

        public SPFile GetFile(string url)
        {
            return new SPFile(this, url);
        }

        /// <summary>The web is held in memory, so there is nothing to save.</summary>
        public void Update() { }

        public void Dispose() { }
    }

    public class SPFile
    {
        private readonly SPWeb web;
        private readonly string url;

        internal SPFile(SPWeb web, string url)
        {
            this.web = web;
            this.url = url;
        }

        /// <summary>Throws ArgumentException for an empty URL or one outside the site collection.</summary>
        public bool Exists
        {
            get
            {
                string siteRoot = web.Site.RootWeb.ServerRelativeUrl.TrimEnd('/') + "/";
                if (string.IsNullOrEmpty(url) || !url.StartsWith(siteRoot, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("The URL '" + url + "' is not in the site collection.", "url");
                return web.Site.Files.Contains(url);
            }
        }

        public SPFolder ParentFolder
        {
            get { return new SPFolder(url.Substring(0, url.LastIndexOf('/'))); }
        }
    }

    public class SPFolder
    {
        public SPFolder(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    /// <summary>What the host set up for the current request.</summary>
    public class SPContext
    {
        public static SPContext Current { get; set; }

        public SPSite Site { get; set; }
        public SPWeb Web { get; set; }
        public SPListItem ListItem { get; set; }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>The stand-in has no accounts: the delegate runs at once.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
