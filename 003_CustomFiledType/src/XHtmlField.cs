/*
 * Defines a SharePoint multi-line text field type whose form rendering is handed to
 * XHtmlFieldControl, which edits the value as trimmed text.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;

namespace CustomFiledType
{
    public class XHtmlField :SPFieldMultiLineText
    {
        public XHtmlField(SPFieldCollection fields, string fieldName): base(fields, fieldName)
        {
        }

        public XHtmlField(SPFieldCollection fields, string typeName, string displayName):base(fields, typeName, displayName)
        {
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new XHtmlFieldControl();
                // Binding by internal name lets the control find this field's value in the current
                // list item.
                fieldControl.FieldName = this.InternalName;
                return fieldControl;
            }
        }
    }
}
