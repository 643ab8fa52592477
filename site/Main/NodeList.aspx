<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.NodeList" MasterPageFile="~/MainMaster.master" Title="Объекты учета" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Объект учета">
                <Items>
                    <dx:NavBarItem Name="CardItem" Text="Карточка" />
                    <dx:NavBarItem Name="TableItem" Text="Таблица" />
                    <dx:NavBarItem Name="GraphItem" Text="График" />
                    <dx:NavBarItem Name="LastConsumptionItem" Text="Последние данные" />
                    <dx:NavBarItem Name="ReportItem" Text="Отчет" />
                    <dx:NavBarItem Name="SummaryConsumptionItem" Text="Сводный отчет" />
                </Items>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxPanel ID="toolbox" runat="server" CssClass="toolbox">
        Группа объектов: <dx:ASPxComboBox ID="nodeGroupList" runat="server" AllowNull="true" ClientInstanceName="nodeGroupList" TextField="Title" ValueField="Id" />
    </dx:ASPxPanel>
    <dx:ASPxGridView ID="nodeGrid" runat="server" ClientInstanceName="nodeGrid" KeyFieldName="Id" AutoGenerateColumns="False" Width="100%"
        OnHtmlRowCreated="nodeGrid_HtmlRowCreated" OnDetailRowGetButtonVisibility="nodeGrid_DetailRowGetButtonVisibility"
        OnDetailRowExpandedChanged="nodeGrid_DetailRowExpandedChanged" OnCustomCallback="nodeGrid_CustomCallback"
        OnCustomColumnSort="nodeGrid_CustomColumnSort" OnHeaderFilterFillItems="nodeGrid_HeaderFilterFillItems">
        <Columns>
            <dx:GridViewDataTextColumn FieldName="Title" Caption="Объект учета" SortIndex="0" SortOrder="Ascending">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="Address" Caption="Адрес">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewBandColumn Caption="Системы учета">
                <Columns>
                    <dx:GridViewDataTextColumn FieldName="Systems.Heat.HasMeasurePoints" Name="HasHeat" Caption="ТС" Width="30px">
                        <DataItemTemplate><dx:ASPxImage ID="HasHeatImage" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataTextColumn>
                    <dx:GridViewDataTextColumn FieldName="Systems.HotWater.HasMeasurePoints" Name="HasHotWater" Caption="ГВС" Width="30px">
                        <DataItemTemplate><dx:ASPxImage ID="HasHotWaterImage" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataTextColumn>
                    <dx:GridViewDataTextColumn FieldName="Systems.ColdWater.HasMeasurePoints" Name="HasColdWater" Caption="ХВС" Width="30px">
                        <DataItemTemplate><dx:ASPxImage ID="HasColdWaterImage" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataTextColumn>
                    <dx:GridViewDataTextColumn FieldName="Systems.Steam.HasMeasurePoints" Name="HasSteam" Caption="Пар" Width="30px">
                        <DataItemTemplate><dx:ASPxImage ID="HasSteamImage" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataTextColumn>
                    <dx:GridViewDataTextColumn FieldName="Systems.Gas.HasMeasurePoints" Name="HasGas" Caption="Газ" Width="30px">
                        <DataItemTemplate><dx:ASPxImage ID="HasGasImage" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataTextColumn>
                    <dx:GridViewDataTextColumn FieldName="Systems.Electricity.HasMeasurePoints" Name="HasElectricity" Caption="ЭЭ" Width="30px">
                        <DataItemTemplate><dx:ASPxImage ID="HasElectricityImage" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataTextColumn>
                </Columns>
            </dx:GridViewBandColumn>
        </Columns>
        <Settings ShowHeaderFilterButton="true" />
        <SettingsPager PageSize="50" />
        <SettingsDetail ShowDetailRow="true" />
        <Templates>
            <DetailRow>
                <dx:ASPxGridView ID="detailGrid" runat="server" KeyFieldName="Id" AutoGenerateColumns="False" Width="100%"
                    OnInit="detailGrid_OnInit" OnHtmlRowCreated="detailGrid_HtmlRowCreated" OnCustomColumnSort="detailGrid_CustomColumnSort"
                    OnCustomUnboundColumnData="nodeGrid_CustomUnboundColumnData">
                    <Columns>
                        <dx:GridViewDataTextColumn FieldName="SystemType" Caption="Система" Width="30px">
                            <DataItemTemplate><dx:ASPxImage ID="SystemTypeIDImage" runat="server" /></DataItemTemplate>
                        </dx:GridViewDataTextColumn>
                        <dx:GridViewDataTextColumn FieldName="State" Caption="Состояние" Width="30px">
                            <DataItemTemplate><dx:ASPxImage ID="MeasurePointStateImage" runat="server" /></DataItemTemplate>
                        </dx:GridViewDataTextColumn>
                        <dx:GridViewDataTextColumn FieldName="AutoPoll.CommLinkType" Caption="Связь" Width="30px">
                            <DataItemTemplate><dx:ASPxImage ID="CommLinkTypeImage" runat="server" /></DataItemTemplate>
                        </dx:GridViewDataTextColumn>
                        <dx:GridViewDataTextColumn FieldName="Title" Caption="Точка учета" SortIndex="0" SortOrder="Ascending"><Settings SortMode="Custom" /></dx:GridViewDataTextColumn>
                        <dx:GridViewDataTextColumn FieldName="MeterSerialNumber" UnboundType="String" Caption="Заводской номер"><Settings SortMode="Custom" /></dx:GridViewDataTextColumn>
                        <dx:GridViewDataTextColumn FieldName="MeterDeviceType" UnboundType="String" Caption="Прибор (счетчик)"><Settings SortMode="Custom" /></dx:GridViewDataTextColumn>
                    </Columns>
                </dx:ASPxGridView>
            </DetailRow>
        </Templates>
    </dx:ASPxGridView>
    <dx:ASPxPopupMenu ID="popupMenu" runat="server" ClientInstanceName="popupMenu" CssClass="popup_menu" OnItemClick="popupMenu_ItemClick">
        <Items>
            <dx:MenuItem Name="CardItem" Text="Карточка" />
            <dx:MenuItem Name="TableItem" Text="Таблица" />
            <dx:MenuItem Name="GraphItem" Text="График" />
            <dx:MenuItem Name="LastConsumptionItem" Text="Последние данные" />
            <dx:MenuItem Name="ReportItem" Text="Отчет" />
            <dx:MenuItem Name="SummaryConsumptionItem" Text="Сводный отчет" />
        </Items>
    </dx:ASPxPopupMenu>
</asp:Content>
