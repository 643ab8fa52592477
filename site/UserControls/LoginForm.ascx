<%@ Control Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.LoginForm" %>
<dx:ASPxPanel ID="loginPanel" runat="server" CssClass="login_panel">
    <h2>Вход в систему</h2>
    <table>
        <tr><td>Имя входа:</td><td><dx:ASPxTextBox ID="userNameTextBox" runat="server" Width="200px" /></td></tr>
        <tr><td>Пароль:</td><td><dx:ASPxTextBox ID="passwordTextBox" runat="server" Password="true" Width="200px" /></td></tr>
        <tr><td></td><td><dx:ASPxCheckBox ID="rememberPasswordCheckBox" runat="server" Text="Запомнить пароль" /></td></tr>
        <tr><td></td><td><dx:ASPxButton ID="enterButton" runat="server" Text="Войти" OnClick="enterButton_Click" /></td></tr>
    </table>
</dx:ASPxPanel>
