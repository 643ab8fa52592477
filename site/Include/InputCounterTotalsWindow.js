// Окно ввода показаний счетчиков помещения: показ окна с курсором в первом поле.
function showInputCounterTotalsWindow() {
    showPopup(inputTotalsPopup);
    var input = inputTotalsPopup.querySelector("input[type=text]");
    if (input)
        input.focus();
}
