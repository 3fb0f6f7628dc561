/*
 * Renders a SharePoint field through a user control template and exposes its text box as the field
 * value. CreateChildControls loads the template and looks up the text box in non-display modes;
 * Value and Focus then read or write that box, with the setter and Focus forcing child creation
 * first.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace CustomFiledType
{
    public class XHtmlFieldControl : BaseFieldControl
    {
        protected TextBox txtXHtml = null;
        protected override string DefaultTemplateName
        {
            get
            {
                return "XHtmlFieldControl";
            }
        }

        public override object Value
        {
            get
            {
                return this.txtXHtml.Text.Trim();
            }
            set
            {
                this.EnsureChildControls();
                // A null value becomes an empty string; other values are converted to strings and
                // trimmed.
                this.txtXHtml.Text = value == null ? string.Empty : value.ToString().Trim();
            }
        }

        public override void Focus()
        {
            this.EnsureChildControls();
            this.txtXHtml.Focus();
        }

        protected override void CreateChildControls()
        {
            if (this.Field == null)
                return;

            base.CreateChildControls();

            // Display mode returns before the lookup, leaving txtXHtml unset.
            if (this.ControlMode == SPControlMode.Display)
                return;

            this.txtXHtml = (TextBox)this.TemplateContainer.FindControl("txtXHtml");

            if (this.txtXHtml == null)
            {
                throw new ArgumentException("txtXHtml is null. Corrupted XHtmlFieldControl.ascx file.");
            }
        }
    }
}
