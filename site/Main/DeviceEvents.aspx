<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.DeviceEvents" MasterPageFile="~/MainMaster.master" Title="События прибора" %>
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
    <dx:ASPxNavBar ID="paramsBar" runat="server" CssClass="nav_bar">
        <Groups>
            <dx:NavBarGroup Name="Params" Text="Период">
                <ContentTemplate>
                    <dx:ASPxPanel ID="panel" runat="server" CssClass="params_panel">
                        <p>с <dx:ASPxDateEdit ID="startDateEdit" runat="server" /></p>
                        <p>по <dx:ASPxDateEdit ID="endDateEdit" runat="server" /></p>
                        <dx:ASPxButton ID="applyButton" runat="server" Text="Применить" />
                    </dx:ASPxPanel>
                </ContentTemplate>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxPanel ID="toolbox" runat="server" CssClass="toolbox">
        <dx:ASPxMenu ID="exportMenu" runat="server" CssClass="export_menu" OnItemClick="exportMenu_ItemClick">
            <Items>
                <dx:MenuItem Name="pdf" Text="PDF" ToolTip="Экспорт в PDF" />
                <dx:MenuItem Name="xls" Text="XLS" ToolTip="Экспорт в XLS" />
                <dx:MenuItem Name="xlsx" Text="XLSX" ToolTip="Экспорт в XLSX" />
                <dx:MenuItem Name="rtf" Text="RTF" ToolTip="Экспорт в RTF" />
            </Items>
        </dx:ASPxMenu>
    </dx:ASPxPanel>
    <h2><dx:ASPxLabel ID="titleLabel" runat="server" /></h2>
    <dx:ASPxGridView ID="deviceEventsGrid" runat="server" AutoGenerateColumns="False" Width="100%" EnableRowsCache="False"
        OnCustomUnboundColumnData="deviceEventsGrid_CustomUnboundColumnData">
        <Columns>
            <dx:GridViewDataDateColumn FieldName="StartDateTime" Caption="Начало" Width="130px">
                <PropertiesDateEdit DisplayFormatString="dd.MM.yyyy HH:mm" />
            </dx:GridViewDataDateColumn>
            <dx:GridViewDataDateColumn FieldName="EndDateTime" Caption="Окончание" Width="130px">
                <PropertiesDateEdit DisplayFormatString="dd.MM.yyyy HH:mm" />
            </dx:GridViewDataDateColumn>
            <dx:GridViewDataTextColumn FieldName="ArchiveType1" UnboundType="String" Caption="Архив" Width="150px" />
            <dx:GridViewDataTextColumn FieldName="HeatLeadInNumber1" UnboundType="String" Caption="Ввод" Width="60px" />
            <dx:GridViewDataTextColumn FieldName="Code" Caption="Код" Width="60px" />
            <dx:GridViewDataTextColumn FieldName="Description" Caption="Описание" Width="300px" />
        </Columns>
        <SettingsPager PageSize="50" />
    </dx:ASPxGridView>
    <dx:ASPxGridViewExporter ID="gridExporter" runat="server" GridViewID="deviceEventsGrid" />
</asp:Content>
