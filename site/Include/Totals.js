// Личный кабинет жильца: выбор помещения отправляет страницу на сервер (месяц выбирается пунктами меню),
// кнопка "Ввод показаний" открывает окно ввода показаний.
document.addEventListener("DOMContentLoaded", function () {
    if (window.roomsListBox)
        roomsListBox.addEventListener("change", function () { roomsListBox.form.submit(); });
    if (window.inputTotalsButton)
        inputTotalsButton.addEventListener("click", function (e) {
            e.preventDefault();
            showInputCounterTotalsWindow();
        });
});
