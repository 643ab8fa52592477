// Профиль мощности точки учета: переход на страницы той же точки учета.
document.addEventListener("DOMContentLoaded", function () {
    setupNavigation(window.navBar, function () { return getQueryParameter("ObjectId"); }, {
        TableItem: "/Main/MeasurePointConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/MeasurePointConsumptionGraph.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.MeasurePoint,
        ReportItem: function (id) { showReportWindow(ReportEntity.MeasurePoint, [id]); }
    });
});
