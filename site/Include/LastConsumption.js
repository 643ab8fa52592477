// Последние данные объекта или точки учета: переход на таблицу, график и отчет того же объекта.
document.addEventListener("DOMContentLoaded", function () {
    var node = getQueryParameter("ObjectType") == ObjectType.Node;
    var urls = node ? {
        TableItem: "/Main/ConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/ConsumptionGraph.aspx?ObjectId={0}",
        ReportItem: function (id) { showReportWindow(ReportEntity.Node, [id]); }
    } : {
        TableItem: "/Main/MeasurePointConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/MeasurePointConsumptionGraph.aspx?ObjectId={0}",
        ReportItem: function (id) { showReportWindow(ReportEntity.MeasurePoint, [id]); }
    };
    setupNavigation(window.navBar, function () { return getQueryParameter("ObjectId"); }, urls);
});
