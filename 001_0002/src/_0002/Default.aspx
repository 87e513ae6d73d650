<%@ Page Inherits="_0002.Default" %>
<meta charset="utf-8" />
<form id="form1" runat="server">
    <asp:Label ID="Label1" runat="server" />
    <asp:Label ID="Label2" runat="server" />
</form>
