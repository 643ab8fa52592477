<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.IncidentCard" MasterPageFile="~/MainMaster.master" Title="Карточка нештатной ситуации" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <dx:ASPxRoundPanel ID="cardPanel" runat="server" HeaderText="Карточка нештатной ситуации" CssClass="card">
        <table class="card_table">
            <tr><td><dx:ASPxLabel ID="objectType" runat="server" />:</td><td><dx:ASPxLabel ID="objectTitle" runat="server" /></td></tr>
            <tr><td>Адрес:</td><td><dx:ASPxLabel ID="address" runat="server" /></td></tr>
            <tr><td>Тип:</td><td><dx:ASPxLabel ID="type" runat="server" /></td></tr>
            <tr><td>Важность:</td><td><dx:ASPxImage ID="importanceImage" runat="server" /> <dx:ASPxLabel ID="importance" runat="server" /></td></tr>
            <tr><td>Состояние:</td><td><dx:ASPxImage ID="isClosedImage" runat="server" /> <dx:ASPxLabel ID="isClosed" runat="server" /></td></tr>
            <tr><td>Начало:</td><td><dx:ASPxLabel ID="startDate" runat="server" /></td></tr>
            <tr><td>Окончание:</td><td><dx:ASPxLabel ID="endDate" runat="server" /></td></tr>
            <tr><td>Описание:</td><td><dx:ASPxLabel ID="description" runat="server" /></td></tr>
        </table>
    </dx:ASPxRoundPanel>
    <dx:ASPxRoundPanel ID="incidentLogPanel" runat="server" HeaderText="Журнал" CssClass="card">
        <dx:ASPxGridView ID="incidentLogGrid" runat="server" AutoGenerateColumns="False" Width="100%"
            OnCustomColumnDisplayText="incidentLogGrid_CustomColumnDisplayText">
            <Columns>
                <dx:GridViewDataDateColumn FieldName="DateTime" Name="Date" Caption="Дата" Width="130px" />
                <dx:GridViewDataTextColumn FieldName="ShortMessage" Caption="Сообщение" />
            </Columns>
            <SettingsPager PageSize="50" />
        </dx:ASPxGridView>
    </dx:ASPxRoundPanel>
</asp:Content>
