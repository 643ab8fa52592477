// Список точек учета: переход на страницы выбранной точки учета, выбор группы объектов.
document.addEventListener("DOMContentLoaded", function () {
    var grid = window.measurePointGrid;
    var urls = {
        CardItem: "/Main/MeasurePointCard.aspx?ObjectId={0}",
        TableItem: "/Main/MeasurePointConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/MeasurePointConsumptionGraph.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.MeasurePoint,
        ElectricPowerItem: "/Main/ElectricPower.aspx?ObjectId={0}",
        DeviceEventsItem: "/Main/DeviceEvents.aspx?ObjectId={0}",
        ContractAnalysisItem: "/Main/ContractAnalysis.aspx?ObjectId={0}",
        ReportItem: function (id) { showReportWindow(ReportEntity.MeasurePoint, [id]); }
    };
    var selected = function () { return grid ? grid.focusedKey : null; };
    setupNavigation(window.navBar, selected, urls);
    setupNavigation(window.popupMenu, selected, urls);
    setupGridPopupMenu(grid, window.popupMenu);
    if (grid)
        grid.addEventListener("dblclick", function (e) {
            if (e.target.closest("tr[data-index]"))
                window.location = urls.CardItem.replace("{0}", grid.focusedKey);
        });
    if (window.nodeGroupList)
        nodeGroupList.addEventListener("change", function () { grid.PerformCallback(""); });
});
