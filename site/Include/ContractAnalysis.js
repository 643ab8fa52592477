// Анализ по договору: переход на страницы точки учета, открытой на странице.
document.addEventListener("DOMContentLoaded", function () {
    var urls = {
        TableItem: "/Main/MeasurePointConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/MeasurePointConsumptionGraph.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.MeasurePoint,
        ReportItem: function (id) { showReportWindow(ReportEntity.MeasurePoint, [id]); }
    };
    // Пункты, недоступные по правам, сервер выводит отключенными.
    if (window.navBar)
        navBar.querySelectorAll("li.dxnb-disabled").forEach(function (item) { item.classList.add("disabled"); });
    setupNavigation(window.navBar, function () { return getQueryParameter("ObjectId"); }, urls);
});
