// Stand-in for SharePoint: the setup folder and the HTML and URL encoders (System.Web's do the work).
using System.IO;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>The folder of this machine that stands for SharePoint's setup folder; the host sets it.</summary>
        public static string SetupPath { get; set; }

        public static string GetGenericSetupPath(string subdir)
        {
            return Path.Combine(SetupPath, subdir);
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }

        public static string HtmlUrlAttributeEncode(string value)
        {
            return HttpUtility.HtmlAttributeEncode(HttpUtility.UrlPathEncode(value));
        }

        public static string UrlKeyValueEncode(string value)
        {
            return HttpUtility.UrlEncode(value);
        }
    }
}
