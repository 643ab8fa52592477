// График потребления точки учета: переход на другие страницы точки учета.
document.addEventListener("DOMContentLoaded", function () {
    setupNavigation(window.navBar, function () { return getQueryParameter("ObjectId"); }, {
        TableItem: "/Main/MeasurePointConsumptionTable.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.MeasurePoint,
        ReportItem: function (id) { showReportWindow(ReportEntity.MeasurePoint, [id]); }
    });
});
