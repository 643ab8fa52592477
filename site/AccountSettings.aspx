<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.AccountSettings" MasterPageFile="~/MainMaster.master" Title="Настройки учетной записи" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <dx:ASPxRoundPanel ID="settingsPanel" runat="server" HeaderText="Настройки учетной записи" CssClass="card">
        <p><dx:ASPxCheckBox ID="oneWindowModeCheckBox" runat="server" Text="Режим одного окна" /></p>
        <dx:ASPxButton ID="saveButton" runat="server" Text="Сохранить" OnClick="saveButton_Click" />
    </dx:ASPxRoundPanel>
</asp:Content>
