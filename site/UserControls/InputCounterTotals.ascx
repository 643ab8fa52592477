<%@ Control Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.InputCounterTotalsWindow" %>
<dx:ASPxPopupControl ID="inputTotalsPopup" runat="server" ClientInstanceName="inputTotalsPopup" CssClass="popup input_totals_window" HeaderText="Ввод показаний">
    <dx:ASPxPanel ID="commonPanel" runat="server">
        <asp:Table ID="inputTotalsTable" runat="server" CssClass="totals_table" />
        <div class="popup_buttons">
            <dx:ASPxButton ID="inputButton" runat="server" Text="Ввести" OnClick="inputButton_Click" />
            <dx:ASPxButton ID="cancelButton" runat="server" Text="Отмена" CssClass="close_button" />
        </div>
    </dx:ASPxPanel>
</dx:ASPxPopupControl>
