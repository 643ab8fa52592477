<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.ElectricPower" MasterPageFile="~/MainMaster.master" Title="Профиль мощности" %>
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
            <dx:NavBarGroup Name="Params" Text="Параметры">
                <ContentTemplate>
                    <dx:ASPxPanel ID="panel" runat="server" CssClass="params_panel">
                        <p>с <dx:ASPxDateEdit ID="startDateEdit" runat="server" /></p>
                        <p>по <dx:ASPxDateEdit ID="endDateEdit" runat="server" /></p>
                        <p><dx:ASPxRadioButton ID="realRadioButton" runat="server" GroupName="dataKind" Text="Реальные" />
                            <dx:ASPxRadioButton ID="rawRadioButton" runat="server" GroupName="dataKind" Text="Исходные" /></p>
                        <p>Усреднение: <dx:ASPxComboBox ID="intervalComboBox" runat="server" /></p>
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
                <dx:MenuItem Name="xml80020" Text="XML 80020" ToolTip="Экспорт в XML 80020" />
                <dx:MenuItem Name="pdf" Text="PDF" ToolTip="Экспорт в PDF" />
                <dx:MenuItem Name="xls" Text="XLS" ToolTip="Экспорт в XLS" />
                <dx:MenuItem Name="xlsx" Text="XLSX" ToolTip="Экспорт в XLSX" />
                <dx:MenuItem Name="rtf" Text="RTF" ToolTip="Экспорт в RTF" />
            </Items>
        </dx:ASPxMenu>
    </dx:ASPxPanel>
    <h2><dx:ASPxLabel ID="titleLabel" runat="server" /></h2>
    <dx:WebChartControl ID="electricPowerChart" runat="server" Width="1000px" Height="400px">
        <Series>
            <dx:Series Name="P, кВт" ArgumentDataMember="DateTime" ValueDataMembersSerializable="P" Label-Visible="False" />
            <dx:Series Name="Q, квар" ArgumentDataMember="DateTime" ValueDataMembersSerializable="Q" Label-Visible="False" />
        </Series>
    </dx:WebChartControl>
    <dx:ASPxGridView ID="electricPowerGrid" runat="server" KeyFieldName="DateTime" AutoGenerateColumns="False" EnableRowsCache="False">
        <Columns>
            <dx:GridViewDataDateColumn FieldName="DateTime" Caption="Дата и время" Width="140px">
                <PropertiesDateEdit DisplayFormatString="dd.MM.yyyy HH:mm" />
            </dx:GridViewDataDateColumn>
            <dx:GridViewDataTextColumn FieldName="P" Caption="P, кВт" Width="100px">
                <PropertiesTextEdit DisplayFormatString="N3" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="Q" Caption="Q, квар" Width="100px">
                <PropertiesTextEdit DisplayFormatString="N3" />
            </dx:GridViewDataTextColumn>
        </Columns>
        <SettingsPager PageSize="48" />
    </dx:ASPxGridView>
    <dx:ASPxGridViewExporter ID="gridExporter" runat="server" GridViewID="electricPowerGrid" />
</asp:Content>
