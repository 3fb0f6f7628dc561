/*
 * Starts the example web application in-process once for the test class and renders Default.aspx
 * in English and French. The tests check the markup of the meta tags, breadcrumb, notice link,
 * last-modified date, list rollup and XHtml field control. TestHost methods run inside the
 * application's domain, so they can change SPContext.Current for one request and restore it
 * afterwards. Extra pages written next to Default.aspx cover the error paths. A last test starts
 * its own host so it can alter the field control's template.
 */
using System;
using System.IO;
using Example;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    /// <summary>The example's page, hosted in-process, with a second page for the error paths.</summary>
    public class PageFixture
    {
        /// <summary>
        /// Errors.aspx holds two rollups, one naming a view that does not exist and one with no
        /// attributes, and adds the XHtml column's rendering control in Display mode during OnLoad.
        /// </summary>
        private const string ErrorsPage = @"<%@ Page Language=""C#"" %>
<%@ Register TagPrefix=""lx"" Namespace=""LorveLix"" Assembly=""LorveLix.ListRollup"" %>
<%@ Import Namespace=""Microsoft.SharePoint"" %>
<%@ Import Namespace=""Microsoft.SharePoint.WebControls"" %>
<script runat=""server"">
    protected override void OnLoad(EventArgs e)
    {
        BaseFieldControl field = SPContext.Current.ListItem.Fields[""XHtml""].FieldRenderingControl;
        field.ControlMode = SPControlMode.Display;
        Form.Controls.Add(field);
        base.OnLoad(e);
    }
</script>
<form runat=""server""><lx:ListRollup runat=""server"" Text=""Resources"" ViewName=""Missing"" /><div class=""empty""><lx:ListRollup runat=""server"" /></div></form>";

        /// <summary>
        /// NoItem.aspx holds only the last-modified control, and it is rendered with no list item
        /// in context.
        /// </summary>
        private const string NoItemPage = @"<%@ Page Language=""C#"" %>
<%@ Register TagPrefix=""clf"" Namespace=""METATagsGenerator"" Assembly=""METATagsGenerator"" %>
<div class=""modified""><clf:LastModifiedDate runat=""server"" /></div>";

        public PageFixture()
        {
            string root = Path.Combine(Path.GetTempPath(), "clf20-web-" + Guid.NewGuid().ToString("N"));
            // Start is asked for a TestHost, so the returned host can be cast to reach the column
            // and list item helpers.
            Host = (TestHost)PageHost.Start(Path.Combine(root, "web"), typeof(TestHost));
            // The extra pages are written into the web folder after Start and before Setup.
            File.WriteAllText(Path.Combine(root, "web", "Errors.aspx"), ErrorsPage);
            File.WriteAllText(Path.Combine(root, "web", "NoItem.aspx"), NoItemPage);
            Host.Setup(root);
            // Both languages are rendered once here and shared by every test in RenderTests,
            // because xUnit builds a class fixture once per test class.
            English = Host.Get("Default.aspx", "Lang=EN");
            French = Host.Get("Default.aspx", "Lang=FR");
        }

        public TestHost Host { get; private set; }
        public string English { get; private set; }
        public string French { get; private set; }
    }

    /// <summary>Runs in the application's domain, where the page's context lives.</summary>
    public class TestHost : PageHost
    {
        public string GetWithoutColumn(string column, string page, string query)
        {
            // The column is removed for one request and added back in finally, so the shared
            // context is whole again for later tests even if rendering throws.
            SPFieldCollection fields = SPContext.Current.ListItem.Fields;
            SPField field = fields[column];
            fields.Remove(field);
            try
            {
                return Get(page, query);
            }
            finally
            {
                fields.Add(field);
            }
        }

        public string GetWithoutListItem(string page)
        {
            // The list item is cleared for one request and restored in finally, in the same way.
            SPListItem item = SPContext.Current.ListItem;
            SPContext.Current.ListItem = null;
            try
            {
                return Get(page, string.Empty);
            }
            finally
            {
                SPContext.Current.ListItem = item;
            }
        }
    }

    public class RenderTests : IClassFixture<PageFixture>
    {
        private readonly PageFixture page;

        public RenderTests(PageFixture page)
        {
            this.page = page;
        }

        [Fact]
        public void MetaTagsComeFromMetaColumnsTitleDatesLanguageAndCreatorDefault()
        {
            Assert.Contains("<meta name=\"dc.description\" content=\"Welcome page of the &quot;demo&quot; site\">", page.English);
            Assert.Contains("<meta name=\"keywords\" content=\"demo, welcome\">", page.English);
            Assert.Contains("<meta name=\"dc.title\" content=\"Welcome\">", page.English);
            Assert.Contains("<meta name=\"dcterms.modified\" scheme=\"W3CDTF\" content=\"2026-11-30\">", page.English);
            Assert.Contains("<meta name=\"dcterms.issued\" scheme=\"W3CDTF\" content=\"2026-01-15\">", page.English);
            Assert.Contains("<meta name=\"dc.subject\" content=\"Government information\">", page.English);
            Assert.Contains("<meta name=\"dc.language\" scheme=\"ISO639-2/T\" content=\"eng\">", page.English);
            Assert.Contains("<meta name=\"dc.creator\" content=\"Government of Canada\">", page.English);
            Assert.Contains("<meta name=\"dc.language\" scheme=\"ISO639-2/T\" content=\"fra\">", page.French);
            Assert.Contains("<meta name=\"dc.creator\" content=\"Gouvernement du Canada\">", page.French);
            // Without the dc.creator column the creator tag is still written, with empty content,
            // and the other tags are unchanged.
            string withoutCreator = page.Host.GetWithoutColumn("dc.creator", "Default.aspx", "Lang=EN");
            Assert.Contains("<meta name=\"dc.title\" content=\"Welcome\">", withoutCreator);
            Assert.Contains("<meta name=\"dc.creator\" content=\"\">", withoutCreator);
        }

        [Fact]
        public void BreadcrumbLinksAncestorsBelowTheRootWithHomeForTheVariationAndEndsWithThePage()
        {
            Assert.Contains("<div class=\"breadcrumb\"><span><a class=\"ms-sitemapdirectional\" href=\"/English/default.aspx\">Home</a></span><span> &gt; </span>"
                + "<span><a class=\"ms-sitemapdirectional\" href=\"/English/Section/default.aspx\">Section</a></span><span> &gt; </span><span>Welcome</span></div>", page.English);
        }

        [Fact]
        public void ImportantNoticeLinksByLanguageAndToHashWithoutTheColumn()
        {
            Assert.Contains("<div class=\"notice\"><a href=\"/en/notices.aspx\">Important Notices</a></div>", page.English);
            Assert.Contains("<div class=\"notice\"><a href=\"/fr/avis.aspx\">Avis importants</a></div>", page.French);
            // Without the important.notice column the link points at # but keeps the French text.
            Assert.Contains("<div class=\"notice\"><a href=\"#\">Avis importants</a></div>", page.Host.GetWithoutColumn("important.notice", "Default.aspx", "Lang=FR"));
        }

        [Fact]
        public void LastModifiedDateIsWrittenAsIsoDateAndNothingWithoutAPage()
        {
            Assert.Contains("<div class=\"modified\">2026-11-30</div>", page.English);
            // With no list item in context the date control writes nothing.
            Assert.Contains("<div class=\"modified\"></div>", page.Host.GetWithoutListItem("NoItem.aspx"));
        }

        [Fact]
        public void ListRollupRendersEachViewColumnUnderItsHeaderAndMissingViewAsError()
        {
            // Header ids match the headers attributes of the cells below, and the column order
            // follows the view.
            Assert.Contains("<tr><th id='Notes'>Notes</th><th id='URL'>URL</th><th id='Created By'>Created By</th><th id='Title'>Title</th><th id='Type'>Type</th></tr>", page.English);
            Assert.Contains("<tr><td headers='Notes'>Published yearly</td><td headers='URL'><a href = 'http://localhost/docs/report.docx'> Report</a></td>"
                + "<td headers='Created By'><a href = '/_layouts/userdisp.aspx?ID=1'>Jane Doe</a></td><td headers='Title'>Annual report</td>"
                + "<td headers='Type'><Img Src= '/_layouts/images/icdocx.gif'></Img></td></tr>", page.English);
            // The ampersand in Notes is HTML-encoded, and an item with no Notes gets an empty
            // cell.
            Assert.Contains("<td headers='Notes'>Figures &amp; tables</td>", page.English);
            Assert.Contains("<tr><td headers='Notes'></td><td headers='URL'><a href = 'http://localhost/docs/plan.pptx'> Plan</a></td>", page.English);
            string errors = page.Host.Get("Errors.aspx", "");
            // The missing view shows up as the exception text inside a table cell, with its quotes
            // encoded, and the rollup with no properties renders nothing inside its div.
            Assert.Contains("<tr><td>System.ArgumentException: View &#39;Missing&#39; does not exist.", errors);
            Assert.Contains("<div class=\"empty\"></div>", errors);
        }

        [Fact]
        public void FieldControlBuildsTheTrimmedTextBoxInEditModeAndNoneInDisplayMode()
        {
            // In Edit mode the template's txtXHtml textarea holds the column text; the pattern
            // allows an optional carriage return in the line break that follows the opening tag.
            Assert.Matches("<textarea [^>]*id=\"[^\"]*txtXHtml\">\r?\nText of the XHtml column</textarea>", page.English);
            // In Display mode CreateChildControls builds no template, so txtXHtml is absent from
            // Errors.aspx.
            string display = page.Host.Get("Errors.aspx", "");
            Assert.Contains("<tr><td>System.ArgumentException", display);
            Assert.DoesNotContain("txtXHtml", display);
        }

        [Fact]
        public void FieldControlFailsOnATemplateWithoutTxtXHtml()
        {
            // This test uses a host of its own because it alters the template before Setup, which
            // leaves the shared fixture's template intact.
            string root = Path.Combine(Path.GetTempPath(), "clf20-web-" + Guid.NewGuid().ToString("N"));
            PageHost host = PageHost.Start(Path.Combine(root, "web"), typeof(PageHost));
            string template = Path.Combine(root, "web", "_controltemplates", "XHtmlFieldControl.ascx");
            // Renaming txtXHtml in the template makes the control's lookup fail, and the page then
            // shows the control's own error text.
            File.WriteAllText(template, File.ReadAllText(template).Replace("txtXHtml", "other"));
            host.Setup(root);
            Assert.Contains("txtXHtml is null. Corrupted XHtmlFieldControl.ascx file.", host.Get("Default.aspx", ""));
        }
    }
}
