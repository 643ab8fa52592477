// Общие скрипты страниц.

// Главное меню: на сервер отправляется только пункт "Выход"; остальные пункты без адреса ничего не делают.
document.addEventListener("click", function (e) {
    var link = e.target.closest ? e.target.closest("a") : null;
    if (!link || !window.mainMenu || !window.mainMenu.contains(link))
        return;
    var item = link.closest("li[data-name]");
    if (item && item.getAttribute("data-name") != "Exit" && link.getAttribute("href").indexOf("javascript:") == 0)
        e.preventDefault();
});

// Показывает всплывающее окно.
function showPopup(popup) {
    popup.style.display = "";
    document.getElementById(popup.id + "_S").value = "1";
}

// Скрывает всплывающее окно.
function hidePopup(popup) {
    popup.style.display = "none";
    document.getElementById(popup.id + "_S").value = "0";
}

// Кнопка с классом close_button закрывает свое всплывающее окно, не отправляя страницу на сервер.
document.addEventListener("click", function (e) {
    if (!e.target.classList || !e.target.classList.contains("close_button"))
        return;
    var popup = e.target.closest(".popup");
    if (popup) {
        e.preventDefault();
        hidePopup(popup);
    }
});

// Переход по пунктам панели навигации или всплывающего меню на страницы объекта.
// menu — элемент панели со свойствами cpXxxPermission, getId — функция, возвращающая ObjectId,
// urls — адрес страницы по имени пункта ("{0}" заменяется на ObjectId) или функция, получающая ObjectId.
// Пункты без права, без адреса и отключенные на сервере недоступны.
function setupNavigation(menu, getId, urls) {
    if (!menu)
        return;
    menu.querySelectorAll("li[data-name]").forEach(function (item) {
        var name = item.getAttribute("data-name");
        if (menu["cp" + name.replace(/Item$/, "") + "Permission"] === false || !(name in urls) || item.classList.contains("dxnb-disabled"))
            item.classList.add("disabled");
    });
    menu.addEventListener("click", function (e) {
        var item = e.target.closest("li[data-name]");
        if (!item)
            return;
        e.preventDefault();
        var id = getId();
        if (item.classList.contains("disabled") || id == null)
            return;
        var url = urls[item.getAttribute("data-name")];
        if (typeof url == "function")
            url(id);
        else
            window.location = url.replace("{0}", encodeURIComponent(id));
    });
}

// Всплывающее меню строк таблицы: открывается правой кнопкой мыши по строке.
function setupGridPopupMenu(grid, popupMenu) {
    if (!grid || !popupMenu)
        return;
    grid.addEventListener("contextmenu", function (e) {
        if (!e.target.closest("tr[data-index]"))
            return;
        e.preventDefault();
        popupMenu.style.position = "fixed";
        popupMenu.style.left = e.clientX + "px";
        popupMenu.style.top = e.clientY + "px";
        popupMenu.style.display = "block";
    });
    document.addEventListener("click", function () { popupMenu.style.display = "none"; });
}

// Значение параметра адреса страницы.
function getQueryParameter(name) {
    var match = new RegExp("[?&]" + name + "=([^&]*)").exec(window.location.search);
    return match ? decodeURIComponent(match[1]) : null;
}
