<%-- Stand-in for the ERP's main page and sign-in: no password; it sets Session["LoginUserId"] and opens Sel. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void btnLOGIN_Click(object sender, EventArgs e)
    {
        Session["LoginUserId"] = txtUSERID.Text.Trim();
        Response.Redirect(Request.QueryString["Sel"] + ".aspx?Sel=" + Request.QueryString["Sel"]);
    }
</script>
<html><head><meta charset="utf-8" /></head><body><form runat="server">
使用者代號 <asp:TextBox ID="txtUSERID" runat="server" /> <asp:Button ID="btnLOGIN" runat="server" Text="登入" OnClick="btnLOGIN_Click" />
</form></body></html>
