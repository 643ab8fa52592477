// Окно сообщений (messageWindow): закрывается кнопкой "Закрыть" (см. Common.js, класс close_button).
