<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.IncidentList" MasterPageFile="~/MainMaster.master" Title="Нештатные ситуации" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="paramsBar" runat="server" CssClass="nav_bar">
        <Groups>
            <dx:NavBarGroup Name="Params" Text="Период">
                <ContentTemplate>
                    <dx:ASPxPanel ID="panel" runat="server">
                        <dx:ASPxRadioButton ID="newRadioButton" runat="server" ClientInstanceName="newRadioButton" GroupName="period" Text="Новые" Checked="true" /><br />
                        <dx:ASPxRadioButton ID="weekRadioButton" runat="server" ClientInstanceName="weekRadioButton" GroupName="period" Text="За неделю" /><br />
                        <dx:ASPxRadioButton ID="monthRadioButton" runat="server" ClientInstanceName="monthRadioButton" GroupName="period" Text="За месяц" /><br />
                        <dx:ASPxRadioButton ID="periodRadioButton" runat="server" ClientInstanceName="periodRadioButton" GroupName="period" Text="За период" /><br />
                        с <dx:ASPxDateEdit ID="startDateEdit" runat="server" ClientInstanceName="startDateEdit" /><br />
                        по <dx:ASPxDateEdit ID="endDateEdit" runat="server" ClientInstanceName="endDateEdit" /><br />
                        <dx:ASPxButton ID="applyButton" runat="server" Text="Применить" />
                    </dx:ASPxPanel>
                </ContentTemplate>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
    <dx:ASPxNavBar ID="contingencyNavBar" runat="server" ClientInstanceName="contingencyNavBar" CssClass="nav_bar" OnItemClick="contingencyNavBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Actions" Text="Нештатная ситуация">
                <Items>
                    <dx:NavBarItem Name="CardItem" Text="Карточка" />
                </Items>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <dx:ASPxPanel ID="toolbox" runat="server" CssClass="toolbox">
        Группа объектов: <dx:ASPxComboBox ID="nodeGroupList" runat="server" AllowNull="true" ClientInstanceName="nodeGroupList" TextField="Title" ValueField="Id" />
    </dx:ASPxPanel>
    <dx:ASPxGridView ID="contingencyGrid" runat="server" ClientInstanceName="contingencyGrid" KeyFieldName="Id" AutoGenerateColumns="False" Width="100%"
        OnHtmlRowCreated="contingencyGrid_HtmlRowCreated" OnCustomCallback="contingencyGrid_CustomCallback"
        OnCustomColumnSort="contingencyGrid_CustomColumnSort" OnHeaderFilterFillItems="contingencyGrid_HeaderFilterFillItems"
        OnCustomColumnDisplayText="contingencyGrid_CustomColumnDisplayText">
        <Columns>
            <dx:GridViewDataTextColumn FieldName="Importance" Name="Importance" Caption="Важность" Width="30px">
                <DataItemTemplate><dx:ASPxImage ID="importanceImage" runat="server" /></DataItemTemplate>
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="IsClosed" Name="IsClosed" Caption="Закрыта" Width="30px">
                <DataItemTemplate><dx:ASPxImage ID="isClosedImage" runat="server" /></DataItemTemplate>
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="ObjectTitle" Caption="Объект">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataTextColumn FieldName="Description" Caption="Описание">
                <Settings SortMode="Custom" AllowHeaderFilter="False" />
            </dx:GridViewDataTextColumn>
            <dx:GridViewDataDateColumn FieldName="StartDateTime" Name="StartDate" Caption="Начало" SortIndex="0" SortOrder="Descending">
                <Settings AllowHeaderFilter="False" />
            </dx:GridViewDataDateColumn>
            <dx:GridViewDataDateColumn FieldName="EndDateTime" Name="EndDate" Caption="Окончание">
                <Settings AllowHeaderFilter="False" />
            </dx:GridViewDataDateColumn>
        </Columns>
        <Settings ShowHeaderFilterButton="true" />
        <SettingsPager PageSize="50" />
    </dx:ASPxGridView>
    <dx:ASPxPopupMenu ID="popupMenu" runat="server" ClientInstanceName="popupMenu" CssClass="popup_menu" OnItemClick="popupMenu_ItemClick">
        <Items>
            <dx:MenuItem Name="CardItem" Text="Карточка" />
        </Items>
    </dx:ASPxPopupMenu>
</asp:Content>
