<%@ Page Language="C#" Inherits="RedirectPage" %>
<html>
<head><title>Blank Page Redirect Solution</title></head>
<body>
<form id="RedirectForm" runat="server">
<h2><asp:Label ID="HedderTextTitle" runat="server" /></h2>
<p><asp:Label ID="OldUrlTitle" runat="server" /> <asp:HyperLink ID="OldUrl" runat="server" /></p>
<p><asp:Label ID="NewUrlTitle" runat="server" /> <asp:HyperLink ID="NewUrl" runat="server" /></p>
<p><asp:Label ID="Comment" runat="server" /></p>
</form>
</body>
</html>
