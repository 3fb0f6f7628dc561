<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<SharePoint:RenderingTemplate ID="XHtmlFieldControl" runat="server">
    <Template>
        <asp:TextBox ID="txtXHtml" runat="server" TextMode="MultiLine" Rows="10" Columns="60" />
    </Template>
</SharePoint:RenderingTemplate>
