<%@ Page Language="C#" %>
<%@ Register TagPrefix="clf" Namespace="METATagsGenerator" Assembly="METATagsGenerator" %>
<%@ Register TagPrefix="lx" Namespace="LorveLix" Assembly="LorveLix.ListRollup" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
    protected override void OnLoad(EventArgs e)
    {
        // The site's language switch keeps the chosen language in the session.
        if (Request.QueryString["Lang"] != null) Session["Lang"] = Request.QueryString["Lang"];
        // As SharePoint's edit form does: the XHtml column's form control in Edit mode.
        BaseFieldControl field = SPContext.Current.ListItem.Fields["XHtml"].FieldRenderingControl;
        field.ControlMode = SPControlMode.Edit;
        FieldForm.Controls.Add(field);
        field.Value = "   Text of the XHtml column   ";
        base.OnLoad(e);
    }
</script>
<html>
<head runat="server">
    <title>Welcome</title>
    <clf:METATagsGenerator runat="server" />
</head>
<body>
    <form runat="server">
        <div class="breadcrumb"><clf:CLF20SiteMap runat="server" /></div>
        <div class="notice"><clf:ImportantNoticeLink runat="server" /></div>
        <div class="modified"><clf:LastModifiedDate runat="server" /></div>
        <lx:ListRollup runat="server" Text="Resources" ViewName="Summary" />
        <asp:PlaceHolder ID="FieldForm" runat="server" />
    </form>
</body>
</html>
