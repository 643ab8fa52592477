<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.MeasurePointConsumptionGraph" MasterPageFile="~/MainMaster.master" Title="График потребления" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Точка учета">
                <Items>
                    <dx:NavBarItem Name="TableItem" Text="Таблица" />
                    <dx:NavBarItem Name="LastConsumptionItem" Text="Последние данные" />
                    <dx:NavBarItem Name="ReportItem" Text="Отчет" />
                </Items>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
    <dx:ASPxNavBar ID="paramsBar" runat="server" CssClass="nav_bar">
        <Groups>
            <dx:NavBarGroup Name="Params" Text="Параметры">
                <ContentTemplate>
                    <dx:ASPxPanel ID="panel" runat="server">
                        <div>Начало периода:</div>
                        <dx:ASPxDateEdit ID="startDateEdit" runat="server" />
                        <div>Конец периода:</div>
                        <dx:ASPxDateEdit ID="endDateEdit" runat="server" />
                        <div><dx:ASPxRadioButton ID="currentRadioButton" runat="server" GroupName="DataType" Text="Текущие" /></div>
                        <div><dx:ASPxRadioButton ID="hourRadioButton" runat="server" GroupName="DataType" Text="Часовые" /></div>
                        <div><dx:ASPxRadioButton ID="dayRadioButton" runat="server" GroupName="DataType" Text="Суточные" /></div>
                        <div><dx:ASPxRadioButton ID="monthRadioButton" runat="server" GroupName="DataType" Text="Месячные" /></div>
                        <div>
                            <dx:ASPxRadioButton ID="realRadioButton" runat="server" GroupName="DataKind" Text="Фактические" />
                            <dx:ASPxRadioButton ID="rawRadioButton" runat="server" GroupName="DataKind" Text="Исходные" />
                        </div>
                        <div><dx:ASPxCheckBox ID="calculatedDataCheckBox" runat="server" Text="Расчетные данные" /></div>
                        <dx:ASPxButton ID="applyButton" runat="server" Text="Применить" />
                    </dx:ASPxPanel>
                </ContentTemplate>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxMenu ID="exportMenu" runat="server" CssClass="export_menu" />
    <dx:WebChartControl ID="consumptionChart" runat="server" Width="1000px" OnCustomDrawAxisLabel="consumptionChart_CustomDrawAxisLabel" />
    <dx:ASPxPopupControl ID="toolTip" runat="server" CssClass="popup" />
</asp:Content>
