<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.MeasurePointList" MasterPageFile="~/MainMaster.master" Title="Точки учета" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Точка учета">
                <Items>
                    <dx:NavBarItem Name="CardItem" Text="Карточка" />
                    <dx:NavBarItem Name="TableItem" Text="Таблица" />
                    <dx:NavBarItem Name="GraphItem" Text="График" />
                    <dx:NavBarItem Name="LastConsumptionItem" Text="Последние данные" />
                    <dx:NavBarItem Name="ElectricPowerItem" Text="Профиль мощности" />
                    <dx:NavBarItem Name="DeviceEventsItem" Text="События прибора" />
                    <dx:NavBarItem Name="ContractAnalysisItem" Text="Анализ по договору" />
                    <dx:NavBarItem Name="ReportItem" Text="Отчет" />
                </Items>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxPanel ID="toolbox" runat="server" CssClass="toolbox">
        Группа объектов: <dx:ASPxComboBox ID="nodeGroupList" runat="server" AllowNull="true" ClientInstanceName="nodeGroupList" TextField="Title" ValueField="Id" />
    </dx:ASPxPanel>
    <dx:ASPxGridView ID="measurePointGrid" runat="server" ClientInstanceName="measurePointGrid" KeyFieldName="Id" AutoGenerateColumns="False" Width="100%"
        OnHtmlRowCreated="measurePointsGrid_HtmlRowCreated" OnHtmlRowPrepared="measurePointGrid_HtmlRowPrepared"
        OnCustomCallback="measurePointGrid_CustomCallback" OnCustomColumnSort="measurePointGrid_CustomColumnSort"
        OnHeaderFilterFillItems="measurePointGrid_HeaderFilterFillItems" OnCustomUnboundColumnData="measurePointGrid_CustomUnboundColumnData">
        <Columns>
            <dx:GridViewDataTextColumn FieldName="SystemType" Caption="Система" Width="30px">
                <DataItemTemplate><dx:ASPxImage ID="SystemTypeIDImage" runat="server" /></DataItemTemplate>
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="State" Name="State" Caption="Состояние" Width="30px">
                <DataItemTemplate><dx:ASPxImage ID="MeasurePointStateImage" runat="server" /></DataItemTemplate>
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="AutoPoll.CommLinkType" Name="CommLinkType" Caption="Связь" Width="30px">
                <DataItemTemplate><dx:ASPxImage ID="CommLinkTypeImage" runat="server" /></DataItemTemplate>
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="FullTitle" Caption="Точка учета" SortIndex="0" SortOrder="Ascending">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="Address" Caption="Адрес">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="MeterSerialNumber" UnboundType="String" Caption="Заводской номер">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="MeterDeviceType" UnboundType="String" Caption="Прибор (счетчик)">
                <Settings SortMode="Custom" />
            </dx:GridViewDataTextColumn>
        </Columns>
        <Settings ShowHeaderFilterButton="true" />
        <SettingsPager PageSize="50" />
    </dx:ASPxGridView>
    <dx:ASPxPopupMenu ID="popupMenu" runat="server" ClientInstanceName="popupMenu" CssClass="popup_menu" OnItemClick="popupMenu_ItemClick">
        <Items>
            <dx:MenuItem Name="CardItem" Text="Карточка" />
            <dx:MenuItem Name="TableItem" Text="Таблица" />
            <dx:MenuItem Name="GraphItem" Text="График" />
            <dx:MenuItem Name="LastConsumptionItem" Text="Последние данные" />
            <dx:MenuItem Name="ElectricPowerItem" Text="Профиль мощности" />
            <dx:MenuItem Name="DeviceEventsItem" Text="События прибора" />
            <dx:MenuItem Name="ContractAnalysisItem" Text="Анализ по договору" />
            <dx:MenuItem Name="ReportItem" Text="Отчет" />
        </Items>
    </dx:ASPxPopupMenu>
</asp:Content>
