// Карточка объекта учета: двойной щелчок по точке учета открывает ее карточку.
document.addEventListener("DOMContentLoaded", function () {
    var grid = window.measurePointsGrid;
    if (grid)
        grid.addEventListener("dblclick", function (e) {
            if (e.target.closest("tr[data-key]"))
                window.location = "/Main/MeasurePointCard.aspx?ObjectId=" + encodeURIComponent(grid.focusedKey);
        });
});
