<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.NodeCard" MasterPageFile="~/MainMaster.master" Title="Карточка объекта учета" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <dx:ASPxRoundPanel ID="cardPanel" runat="server" HeaderText="Карточка объекта учета" CssClass="card">
        <h2><dx:ASPxLabel ID="title" runat="server" /></h2>
        <table class="card_table">
            <tr><td>Адрес:</td><td><dx:ASPxLabel ID="address" runat="server" /></td></tr>
            <tr><td>Номер:</td><td><dx:ASPxLabel ID="number" runat="server" /></td></tr>
            <tr><td>Комментарий:</td><td><dx:ASPxLabel ID="comment" runat="server" /></td></tr>
            <tr><td>Потребитель:</td><td><dx:ASPxLabel ID="customer" runat="server" /></td></tr>
            <tr><td>Ответственное лицо:</td><td><dx:ASPxLabel ID="responsibleName" runat="server" /></td></tr>
            <tr><td>Телефон ответственного:</td><td><dx:ASPxLabel ID="responsiblePhone" runat="server" /></td></tr>
            <tr><td>Обслуживающая организация:</td><td><dx:ASPxLabel ID="serviceCompany" runat="server" /></td></tr>
            <tr><td>Обслуживающий специалист:</td><td><dx:ASPxLabel ID="serviceMan" runat="server" /></td></tr>
        </table>
    </dx:ASPxRoundPanel>
    <dx:ASPxRoundPanel ID="measurePointsPanel" runat="server" HeaderText="Точки учета" CssClass="card">
        <dx:ASPxGridView ID="measurePointsGrid" runat="server" ClientInstanceName="measurePointsGrid" KeyFieldName="Id" AutoGenerateColumns="False" Width="100%"
            OnHtmlRowCreated="measurePointsGrid_HtmlRowCreated" OnCustomColumnSort="measurePointsGrid_CustomColumnSort">
            <Columns>
                <dx:GridViewDataTextColumn FieldName="SystemType" Caption="Система" Width="30px">
                    <DataItemTemplate><dx:ASPxImage ID="SystemTypeIDImage" runat="server" /></DataItemTemplate>
                </dx:GridViewDataTextColumn>
                <dx:GridViewDataTextColumn FieldName="Title" Caption="Точка учета" SortIndex="0" SortOrder="Ascending"><Settings SortMode="Custom" /></dx:GridViewDataTextColumn>
                <dx:GridViewDataTextColumn FieldName="Comment" Caption="Комментарий"><Settings SortMode="Custom" /></dx:GridViewDataTextColumn>
            </Columns>
        </dx:ASPxGridView>
    </dx:ASPxRoundPanel>
</asp:Content>
