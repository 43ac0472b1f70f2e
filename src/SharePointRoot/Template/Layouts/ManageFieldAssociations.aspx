<%@ Page Language="C#" Inherits="FieldUpdater.SharePointRoot.Template.Layouts.ManageFieldAssociations" %>
<!DOCTYPE html>
<html>
<head><title>Field Associations</title></head>
<body>
<form id="form1" runat="server">
    <h2>Field Associations</h2>
    <asp:GridView ID="gvDefinitions" runat="server" AutoGenerateColumns="false" EmptyDataText="No field associations.">
        <Columns>
            <asp:BoundField DataField="ParentFieldName" HeaderText="Parent field" />
            <asp:BoundField DataField="ChildFieldName" HeaderText="Child field" />
            <asp:BoundField DataField="ConnectingFieldName" HeaderText="Connecting field" />
            <asp:BoundField DataField="ConnectionTypeString" HeaderText="Connection type" />
            <asp:CommandField ShowEditButton="true" />
        </Columns>
    </asp:GridView>
    <asp:HiddenField ID="hidEditIndex" runat="server" Value="-1" />
    <table>
        <tr>
            <td>Connection type</td>
            <td><asp:DropDownList ID="ddlConnectionType" runat="server" onchange="ShowConnectionRows()" /></td>
        </tr>
        <tr>
            <td>Parent field</td>
            <td><asp:TextBox ID="txtSource" runat="server" /></td>
        </tr>
        <tr id="trTargetField" runat="server">
            <td>Child field</td>
            <td><asp:TextBox ID="txtDestination" runat="server" /></td>
        </tr>
        <tr id="trConnectionField" runat="server">
            <td>Connecting field</td>
            <td><asp:TextBox ID="txtConnection" runat="server" /></td>
        </tr>
        <tr id="trOracleConnectionSettings" runat="server">
            <td>Oracle connection</td>
            <td>
                Connection string <asp:TextBox ID="txtConnectionString" runat="server" /><br />
                Table <asp:TextBox ID="txtTableName" runat="server" /><br />
                Source column <asp:TextBox ID="txtSourceColumn" runat="server" /><br />
                Target columns (Child=Column;Child2=Column2) <asp:TextBox ID="txtTargetColumns" runat="server" />
            </td>
        </tr>
    </table>
    <asp:Button ID="cmdAdd" runat="server" Text="Add" />
    <asp:Button ID="cmdUpdate" runat="server" Text="Update" CommandName="Update" Visible="false" />
    <asp:Button ID="cmdDelete" runat="server" Text="Delete" Visible="false" />
    <asp:Button ID="cmdCancel" runat="server" Text="Cancel" Visible="false" />
</form>
<script type="text/javascript">
    // Shows the rows that the chosen connection type uses, by the rule the page applies on edit.
    function ShowConnectionRows() {
        var type = document.getElementById('<%= ddlConnectionType.ClientID %>').value;
        document.getElementById('<%= trConnectionField.ClientID %>').style.display = type == 'SharePointLookup' ? '' : 'none';
        document.getElementById('<%= trTargetField.ClientID %>').style.display = type != 'Oracle' ? '' : 'none';
        document.getElementById('<%= trOracleConnectionSettings.ClientID %>').style.display = type == 'Oracle' ? '' : 'none';
    }
    ShowConnectionRows();
</script>
</body>
</html>
