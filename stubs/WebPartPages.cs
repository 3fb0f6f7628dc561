// Stand-in for SharePoint: the web part base on ASP.NET's own WebPart, and its attributes.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>Renders through RenderWebPart alone: outside a zone a web part has no chrome.</summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        protected override void Render(HtmlTextWriter writer)
        {
            RenderWebPart(writer);
        }

        protected virtual void RenderWebPart(HtmlTextWriter output)
        {
        }
    }

    public enum Storage
    {
        None,
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
