<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<%-- Stand-in for a SharePoint list item form: ?List={list id} for a new item, &ID={item id} to edit one. --%>
<!DOCTYPE html>
<html>
<head><title>List item</title></head>
<body>
<form runat="server">
    <SharePoint:ListFieldIterator runat="server" />
</form>
</body>
</html>
