<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.Default" MasterPageFile="~/MainMaster.master" Title="Вход в систему" %>
<%@ Register Src="~/UserControls/LoginForm.ascx" TagPrefix="uc" TagName="LoginForm" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <uc:LoginForm ID="customLogin" runat="server" />
</asp:Content>
