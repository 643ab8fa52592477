<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.ContractAnalysis" MasterPageFile="~/MainMaster.master" Title="Анализ по договору" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Точка учета">
                <Items>
                    <dx:NavBarItem Name="TableItem" Text="Таблица" />
                    <dx:NavBarItem Name="GraphItem" Text="График" />
                    <dx:NavBarItem Name="LastConsumptionItem" Text="Последние данные" />
                    <dx:NavBarItem Name="ReportItem" Text="Отчет" />
                </Items>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxMenu ID="exportMenu" runat="server" CssClass="toolbox" />
    <dx:WebChartControl ID="chartControl" runat="server" Width="800px" Height="450px" />
</asp:Content>
