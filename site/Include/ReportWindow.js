// Окно формирования отчетов (reportWindow).

// Открывает окно формирования отчета по объектам (entity — ReportEntity, ids — их идентификаторы).
function showReportWindow(entity, ids) {
    reportWindow.entity = entity;
    reportWindow.ids = ids;
    showPopup(reportWindow);
}
