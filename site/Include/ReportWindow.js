// Окно формирования отчетов (reportWindow): отчеты объекта учета — сводные отчеты (SummaryReportList),
// отчеты точки учета — шаблоны, полученные со страницы отчета; "Сформировать" открывает страницу отчета.

// Открывает окно формирования отчета по объектам (entity — ReportEntity, ids — их идентификаторы).
function showReportWindow(entity, ids) {
    var summary = entity == ReportEntity.Node;
    reportWindow.entity = entity;
    reportWindow.ids = ids;
    reportPanel.style.display = summary ? "none" : "";
    summaryPanel.style.display = summary ? "" : "none";
    if (summary)
        fillReportList(summaryReportsComboBox, window.SummaryReportList || []);
    else {
        fillReportList(reportComboBox, []);
        $.ajax({
            type: "POST", url: "/Main/ConsumptionReport.aspx/GetReportTemplateList", contentType: "application/json; charset=utf-8",
            data: JSON.stringify({ reportEntity: entity }), dataType: "json",
            success: function (result) { fillReportList(reportComboBox, result.d || []); }
        });
    }
    showPopup(reportWindow);
}

// Заполняет список отчетов: элементы {id, tt} (tt — название в кодировке HTML).
function fillReportList(list, reports) {
    list.innerHTML = "";
    reports.forEach(function (report) {
        var option = document.createElement("option");
        option.value = report.id;
        option.innerHTML = report.tt;
        list.appendChild(option);
    });
}

// "Сформировать": страница отчета с выбранным отчетом, объектами, типом данных и периодом.
document.addEventListener("DOMContentLoaded", function () {
    if (!window.reportGenerateButton)
        return;
    reportGenerateButton.addEventListener("click", function (e) {
        e.preventDefault();
        var list = reportWindow.entity == ReportEntity.Node ? summaryReportsComboBox : reportComboBox;
        if (!list.value) {
            alert("Нет отчетов для формирования.");
            return;
        }
        var dataType = reportMonthRadioButton.querySelector("input").checked ? DeviceDataType.Month
            : reportHourRadioButton.querySelector("input").checked ? DeviceDataType.Hour : DeviceDataType.Day;
        window.open("/Main/ConsumptionReport.aspx?ReportType=" + ReportType.Report + "&ReportId=" + list.value +
            "&ReportEntity=" + reportWindow.entity + "&ObjectIds=" + reportWindow.ids.join(",") + "&DataType=" + dataType +
            "&StartDate=" + reportStartDate.value + "&EndDate=" + reportEndDate.value);
        hidePopup(reportWindow);
    });
});
