<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.MeasurePointConsumptionTable" MasterPageFile="~/MainMaster.master" Title="Таблица потребления" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Точка учета">
                <Items>
                    <dx:NavBarItem Name="GraphItem" Text="График" />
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
                        <div>
                            <dx:ASPxRadioButton ID="consumptionRadioButton" runat="server" GroupName="DataMode" Text="Потребление" />
                            <dx:ASPxRadioButton ID="readingsRadioButton" runat="server" GroupName="DataMode" Text="Показания" />
                        </div>
                        <div><dx:ASPxCheckBox ID="monthCheckBox" runat="server" Text="Месячные" /></div>
                        <div><dx:ASPxCheckBox ID="dayCheckBox" runat="server" Text="Суточные" /></div>
                        <div><dx:ASPxCheckBox ID="hourCheckBox" runat="server" Text="Часовые" /></div>
                        <div><dx:ASPxCheckBox ID="currentCheckBox" runat="server" Text="Текущие" /></div>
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
    <dx:ASPxPanel ID="toolbox" runat="server" CssClass="toolbox">
        <h2><dx:ASPxLabel ID="titleLabel" runat="server" /></h2>
        <dx:ASPxMenu ID="exportMenu" runat="server" CssClass="export_menu" OnItemClick="exportMenu_ItemClick">
            <Items>
                <dx:MenuItem Name="pdf" Text="PDF" ToolTip="Экспорт в PDF" />
                <dx:MenuItem Name="xls" Text="XLS" ToolTip="Экспорт в XLS" />
                <dx:MenuItem Name="xlsx" Text="XLSX" ToolTip="Экспорт в XLSX" />
                <dx:MenuItem Name="rtf" Text="RTF" ToolTip="Экспорт в RTF" />
            </Items>
        </dx:ASPxMenu>
    </dx:ASPxPanel>
    <dx:ASPxGridView ID="consumptionGrid" runat="server" KeyFieldName="DateTime" AutoGenerateColumns="False" Width="100%"
        OnHtmlRowCreated="consumptionGrid_HtmlRowCreated" OnCustomColumnDisplayText="consumptionGrid_CustomColumnDisplayText"
        OnHtmlDataCellPrepared="consumptionGrid_HtmlDataCellPrepared">
        <SettingsPager Mode="ShowAllRecords" />
    </dx:ASPxGridView>
    <dx:ASPxGridViewExporter ID="gridExporter" runat="server" GridViewID="consumptionGrid" />
</asp:Content>
