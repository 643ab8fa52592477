<%@ Control Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.MessageWindow" %>
<dx:ASPxPopupControl ID="messageWindow" runat="server" ClientInstanceName="messageWindow" CssClass="popup message_window">
    <dx:ASPxPanel ID="ASPxPanel1" runat="server">
        <table>
            <tr>
                <td><dx:ASPxImage ID="image" runat="server" ClientVisible="false" /></td>
                <td class="message_text"><asp:Literal ID="message" runat="server" /></td>
            </tr>
        </table>
        <dx:ASPxButton ID="cancelButton" runat="server" Text="Закрыть" CssClass="close_button" />
    </dx:ASPxPanel>
</dx:ASPxPopupControl>
