<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.Error" MasterPageFile="~/MainMaster.master" Title="Ошибка" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="error_page">
        <h2>Ошибка</h2>
        <p><asp:Literal ID="errorMessage" runat="server" /></p>
        <asp:HyperLink ID="defaultPageLink" runat="server" NavigateUrl="/Default.aspx" Text="Перейти на главную страницу." Visible="false" />
    </div>
</asp:Content>
