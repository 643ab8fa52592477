// Список объектов учета: переход на страницы выбранного объекта учета, выбор группы объектов.
document.addEventListener("DOMContentLoaded", function () {
    var grid = window.nodeGrid;
    var urls = {
        CardItem: "/Main/NodeCard.aspx?ObjectId={0}",
        TableItem: "/Main/ConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/ConsumptionGraph.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.Node,
        ReportItem: function (id) { showReportWindow(ReportEntity.Node, [id]); },
        SummaryConsumptionItem: function (id) { showReportWindow(ReportEntity.Node, [id]); }
    };
    var selected = function () { return grid ? grid.focusedKey : null; };
    setupNavigation(window.navBar, selected, urls);
    setupNavigation(window.popupMenu, selected, urls);
    setupGridPopupMenu(grid, window.popupMenu);
    if (window.nodeGroupList)
        nodeGroupList.addEventListener("change", function () { grid.PerformCallback(""); });
});
