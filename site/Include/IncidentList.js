// Список нештатных ситуаций: переход к карточке выбранной ситуации, выбор периода и группы объектов.
document.addEventListener("DOMContentLoaded", function () {
    var grid = window.contingencyGrid;
    var urls = { CardItem: "/Main/IncidentCard.aspx?Id={0}" };
    var selected = function () { return grid ? grid.focusedKey : null; };
    setupNavigation(window.contingencyNavBar, selected, urls);
    setupNavigation(window.popupMenu, selected, urls);
    setupGridPopupMenu(grid, window.popupMenu);
    if (grid)
        grid.addEventListener("dblclick", function (e) {
            if (e.target.closest("tr[data-index]"))
                window.location = urls.CardItem.replace("{0}", grid.focusedKey);
        });
    if (window.nodeGroupList)
        nodeGroupList.addEventListener("change", function () { grid.PerformCallback(""); });

    // Даты периода вводятся только в режиме "За период".
    var enableDates = function () {
        var period = document.getElementById(periodRadioButton.id + "_I").checked;
        startDateEdit.disabled = !period;
        endDateEdit.disabled = !period;
    };
    [newRadioButton, weekRadioButton, monthRadioButton, periodRadioButton].forEach(function (button) {
        button.addEventListener("change", enableDates);
    });
    enableDates();
});
