<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.ConsumptionReport" MasterPageFile="~/MainMaster.master" Title="Отчет" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="toolbox"><dx:ASPxButton ID="exportButton" runat="server" Text="Экспорт в PDF" OnClick="exportButton_Click" /></div>
    <asp:Literal ID="reportContent" runat="server" EnableViewState="false" />
</asp:Content>
