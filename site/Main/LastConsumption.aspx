<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.LastConsumption" MasterPageFile="~/MainMaster.master" Title="Последние данные" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Переход">
                <Items>
                    <dx:NavBarItem Name="TableItem" Text="Таблица" />
                    <dx:NavBarItem Name="GraphItem" Text="График" />
                    <dx:NavBarItem Name="ReportItem" Text="Отчет" />
                </Items>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxMenu ID="exportMenu" runat="server" CssClass="export_menu" OnItemClick="exportMenu_ItemClick">
        <Items>
            <dx:MenuItem Name="pdf" Text="PDF" ToolTip="Экспорт в PDF" />
            <dx:MenuItem Name="xls" Text="XLS" ToolTip="Экспорт в XLS" />
            <dx:MenuItem Name="xlsx" Text="XLSX" ToolTip="Экспорт в XLSX" />
            <dx:MenuItem Name="rtf" Text="RTF" ToolTip="Экспорт в RTF" />
        </Items>
    </dx:ASPxMenu>
    <dx:ASPxPanel ID="lastConsumptionPanel" runat="server" />
</asp:Content>
