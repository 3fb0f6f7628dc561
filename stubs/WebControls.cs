// Stand-in for SharePoint: the field control base, its rendering templates and the context web.
// Rendering templates are .ascx files under ~/_controltemplates/, loaded by ASP.NET itself.
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode
    {
        Invalid,
        Display,
        Edit,
        New
    }

    public class BaseFieldControl : Control
    {
        public string FieldName { get; set; }
        public SPControlMode ControlMode { get; set; }

        /// <summary>The column named by FieldName in the current item, or null.</summary>
        public SPField Field
        {
            get { return SPContext.Current.ListItem.Fields.Find(FieldName); }
        }

        public virtual object Value { get; set; }

        protected virtual string DefaultTemplateName
        {
            get { return null; }
        }

        protected TemplateContainer TemplateContainer { get; private set; }

        /// <summary>
        /// In Edit and New mode, instantiates the rendering template named DefaultTemplateName from
        /// ~/_controltemplates/&lt;name&gt;.ascx; Display mode builds no template.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (ControlMode == SPControlMode.Display) return;
            Control templates = Page.LoadControl("~/_controltemplates/" + DefaultTemplateName + ".ascx");
            RenderingTemplate template = (RenderingTemplate)templates.FindControl(DefaultTemplateName);
            TemplateContainer = new TemplateContainer();
            template.Template.InstantiateIn(TemplateContainer);
            Controls.Add(TemplateContainer);
        }
    }

    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [TemplateContainer(typeof(TemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate Template { get; set; }
    }

    public class TemplateContainer : Control, INamingContainer
    {
    }

    public class SPControl : Control
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }
    }
}
