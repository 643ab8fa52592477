<%@ Control Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.ReportWindow" %>
<dx:ASPxPopupControl ID="reportWindow" runat="server" ClientInstanceName="reportWindow" HeaderText="Формирование отчета" CssClass="popup report_window">
    <dx:ASPxPanel ID="commonPanel" runat="server">
        <dx:ASPxPanel ID="reportPanel" runat="server">
            Отчет: <dx:ASPxComboBox ID="reportComboBox" runat="server" ClientInstanceName="reportComboBox" />
        </dx:ASPxPanel>
        <dx:ASPxPanel ID="summaryPanel" runat="server">
            Сводный отчет: <dx:ASPxComboBox ID="summaryReportsComboBox" runat="server" ClientInstanceName="summaryReportsComboBox" />
        </dx:ASPxPanel>
        <p>Период с <dx:ASPxDateEdit ID="startDate" runat="server" ClientInstanceName="reportStartDate" />
            по <dx:ASPxDateEdit ID="endDate" runat="server" ClientInstanceName="reportEndDate" /></p>
        <dx:ASPxPanel ID="dataTypePanel" runat="server">
            <dx:ASPxRadioButton ID="monthRadioButton" runat="server" GroupName="reportDataType" Text="Месячные" />
            <dx:ASPxRadioButton ID="dayRadioButton" runat="server" GroupName="reportDataType" Text="Суточные" Checked="true" />
            <dx:ASPxRadioButton ID="hourRadioButton" runat="server" GroupName="reportDataType" Text="Часовые" />
        </dx:ASPxPanel>
        <dx:ASPxButton ID="generateButton" runat="server" Text="Сформировать" CssClass="generate_button" />
        <dx:ASPxButton ID="cancelButton" runat="server" Text="Отмена" CssClass="close_button" />
    </dx:ASPxPanel>
</dx:ASPxPopupControl>
