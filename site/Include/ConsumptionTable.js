// Таблица потребления объекта учета: переход на страницы этого объекта учета.
document.addEventListener("DOMContentLoaded", function () {
    setupNavigation(window.navBar, function () { return getQueryParameter("ObjectId"); }, {
        GraphItem: "/Main/ConsumptionGraph.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.Node,
        ReportItem: function (id) { showReportWindow(ReportEntity.Node, [id]); }
    });
});
