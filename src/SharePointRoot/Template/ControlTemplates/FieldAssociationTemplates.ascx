<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<%@ Register TagPrefix="FieldUpdater" Assembly="FieldUpdater" Namespace="FieldUpdater.Classes" %>
<SharePoint:RenderingTemplate ID="CompositeField" runat="server">
    <Template>
        <SharePoint:FormField runat="server" />
        <FieldUpdater:FieldAssociationLoader runat="server" />
    </Template>
</SharePoint:RenderingTemplate>
