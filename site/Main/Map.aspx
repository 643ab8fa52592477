<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.Map" MasterPageFile="~/MainMaster.master" Title="Мнемосхемы" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="paramsBar" runat="server" ClientInstanceName="paramsBar" CssClass="nav_bar">
        <Groups>
            <dx:NavBarGroup Name="Params" Text="Мнемосхема">
                <ContentTemplate>
                    <dx:ASPxPanel ID="panel" runat="server" CssClass="params_panel">
                        <dx:ASPxComboBox ID="mapComboBox" runat="server" ClientInstanceName="mapComboBox" />
                        <dx:ASPxButton ID="applyButton" runat="server" ClientInstanceName="applyButton" Text="Применить" />
                    </dx:ASPxPanel>
                </ContentTemplate>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar">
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
    <div class="map_viewport" style="width:800px;height:500px;">
        <dx:ASPxPanel ID="mapCanvas" runat="server" ClientInstanceName="mapCanvas" CssClass="map_canvas" Width="800px" Height="500px" />
    </div>
    <dx:ASPxLoadingPanel ID="loadingPanel" runat="server" ClientInstanceName="loadingPanel" CssClass="loading_panel" />
</asp:Content>
