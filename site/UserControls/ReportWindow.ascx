<%@ Control Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.ReportWindow" %>
<dx:ASPxPopupControl ID="reportWindow" runat="server" ClientInstanceName="reportWindow" HeaderText="Формирование отчета" CssClass="popup report_window">
    <dx:ASPxPanel ID="commonPanel" runat="server">
        <dx:ASPxPanel ID="reportPanel" runat="server" ClientInstanceName="reportPanel">
            Отчет: <dx:ASPxComboBox ID="reportComboBox" runat="server" ClientInstanceName="reportComboBox" />
        </dx:ASPxPanel>
        <dx:ASPxPanel ID="summaryPanel" runat="server" ClientInstanceName="summaryPanel">
            Сводный отчет: <dx:ASPxComboBox ID="summaryReportsComboBox" runat="server" ClientInstanceName="summaryReportsComboBox" />
        </dx:ASPxPanel>
        <p>Период с <dx:ASPxDateEdit ID="startDate" runat="server" ClientInstanceName="reportStartDate" />
            по <dx:ASPxDateEdit ID="endDate" runat="server" ClientInstanceName="reportEndDate" /></p>
        <dx:ASPxPanel ID="dataTypePanel" runat="server">
            <dx:ASPxRadioButton ID="monthRadioButton" runat="server" ClientInstanceName="reportMonthRadioButton" GroupName="reportDataType" Text="Месячные" />
            <dx:ASPxRadioButton ID="dayRadioButton" runat="server" GroupName="reportDataType" Text="Суточные" Checked="true" />
            <dx:ASPxRadioButton ID="hourRadioButton" runat="server" ClientInstanceName="reportHourRadioButton" GroupName="reportDataType" Text="Часовые" />
        </dx:ASPxPanel>
        <div class="popup_buttons">
            <dx:ASPxButton ID="generateButton" runat="server" ClientInstanceName="reportGenerateButton" Text="Сформировать" />
            <dx:ASPxButton ID="cancelButton" runat="server" Text="Отмена" CssClass="close_button" />
        </div>
    </dx:ASPxPanel>
</dx:ASPxPopupControl>
