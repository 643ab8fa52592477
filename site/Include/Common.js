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
