<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.Totals" MasterPageFile="~/MainMaster.master" Title="Личный кабинет жильца" %>
<%@ Register Src="~/UserControls/InputCounterTotals.ascx" TagPrefix="uc" TagName="InputCounterTotals" %>
<asp:Content ContentPlaceHolderID="LeftColumnContent" runat="server">
    <dx:ASPxNavBar ID="navBar" runat="server" ClientInstanceName="navBar" CssClass="nav_bar" OnItemClick="navBar_ItemClick">
        <Groups>
            <dx:NavBarGroup Name="Rooms" Text="Помещения">
                <ContentTemplate>
                    <dx:ASPxPanel ID="panel" runat="server">
                        <dx:ASPxListBox ID="roomsListBox" runat="server" ClientInstanceName="roomsListBox" Width="100%" />
                    </dx:ASPxPanel>
                </ContentTemplate>
            </dx:NavBarGroup>
        </Groups>
    </dx:ASPxNavBar>
</asp:Content>
<asp:Content ContentPlaceHolderID="RightColumnContent" runat="server">
    <div class="toolbox">
        <dx:ASPxLabel ID="periodLabel" runat="server" Text="Месяц:" />
        <dx:ASPxMenu ID="periodMenu" runat="server" ClientInstanceName="periodMenu" CssClass="period_menu" AllowSelectItem="true" />
    </div>
    <dx:ASPxRoundPanel ID="totalsPanel" runat="server" Width="100%">
        <asp:Table ID="totalsTable" runat="server" CssClass="totals_table" />
        <dx:ASPxButton ID="inputTotalsButton" runat="server" ClientInstanceName="inputTotalsButton" Text="Ввод показаний" />
    </dx:ASPxRoundPanel>
    <uc:InputCounterTotals ID="InputTotalsWindow" runat="server" />
</asp:Content>
