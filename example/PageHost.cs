using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace Example
{
    /// <summary>
    /// ASP.NET hosted in-process: an application domain over a web folder laid out as SharePoint's
    /// (Default.aspx, _controltemplates, bin), with the demo farm's page context built inside it.
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        /// <summary>Lays out <paramref name="webDir"/> and starts an application of <paramref name="hostType"/> over it.</summary>
        public static PageHost Start(string webDir, Type hostType)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string bin = Directory.CreateDirectory(Path.Combine(webDir, "bin")).FullName;
            foreach (string file in Directory.GetFiles(baseDir, "*.dll").Concat(Directory.GetFiles(baseDir, "*.exe")))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }
            File.Copy(Path.Combine(baseDir, "Default.aspx"), Path.Combine(webDir, "Default.aspx"), true);
            string templates = Directory.CreateDirectory(Path.Combine(webDir, "_controltemplates")).FullName;
            File.Copy(Path.Combine(baseDir, "XHtmlFieldControl.ascx"), Path.Combine(templates, "XHtmlFieldControl.ascx"), true);
            return (PageHost)ApplicationHost.CreateApplicationHost(hostType, "/", webDir);
        }

        /// <summary>Builds the demo farm and the page's context inside the application's domain.</summary>
        public void Setup(string root)
        {
            DemoFarm demo = new DemoFarm(root, "http://localhost/");
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", string.Empty, TextWriter.Null));
            try
            {
                demo.AddPublishingPage();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>Requests a page of the application and returns the HTML.</summary>
        public string Get(string page, string query)
        {
            StringWriter output = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
            return output.ToString();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
