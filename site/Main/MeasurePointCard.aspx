<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.MeasurePointCard" MasterPageFile="~/MainMaster.master" Title="Карточка точки учета" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <dx:ASPxRoundPanel ID="cardPanel" runat="server" HeaderText="Карточка точки учета" CssClass="card">
        <h2><dx:ASPxLabel ID="title" runat="server" /></h2>
        <table class="card_table">
            <tr><td>Адрес:</td><td><dx:ASPxLabel ID="address" runat="server" /></td></tr>
            <tr><td>Система:</td><td><dx:ASPxImage ID="systemImage" runat="server" /> <dx:ASPxLabel ID="system" runat="server" /></td></tr>
            <tr><td>Номер:</td><td><dx:ASPxLabel ID="number" runat="server" /></td></tr>
            <tr><td>Комментарий:</td><td><dx:ASPxLabel ID="comment" runat="server" /></td></tr>
            <tr><td>Прибор:</td><td><dx:ASPxLabel ID="device" runat="server" /></td></tr>
            <tr><td>Заводской номер прибора:</td><td><dx:ASPxLabel ID="deviceSerialNumber" runat="server" /></td></tr>
            <tr><td>Счетчик:</td><td><dx:ASPxLabel ID="counter" runat="server" /></td></tr>
            <tr><td>Заводской номер счетчика:</td><td><dx:ASPxLabel ID="counterSerialNumber" runat="server" /></td></tr>
        </table>
    </dx:ASPxRoundPanel>
</asp:Content>
