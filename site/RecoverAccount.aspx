<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.RecoverAccount" MasterPageFile="~/MainMaster.master" Title="Восстановление пароля" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="login_panel">
        <h2>Восстановление пароля</h2>
        <p><asp:Literal ID="message" runat="server" /></p>
        <dx:ASPxFormLayout ID="formLayout" runat="server">
            <p>Укажите имя входа: на адрес электронной почты учетной записи будет отправлено письмо с инструкцией для сброса пароля.</p>
            <table>
                <tr><td>Имя входа:</td><td><dx:ASPxTextBox ID="userNameTextBox" runat="server" Width="200px" /></td></tr>
                <tr><td>Код проверки:</td><td><dx:ASPxCaptcha ID="captcha" runat="server" /></td></tr>
                <tr><td></td><td><dx:ASPxButton ID="recoveryPasswordButton" runat="server" Text="Восстановить пароль" OnClick="recoveryPasswordButton_Click" /></td></tr>
            </table>
        </dx:ASPxFormLayout>
    </div>
</asp:Content>
