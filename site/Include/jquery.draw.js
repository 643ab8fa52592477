// jquery.draw: рисование фигур SVG. $(элементы).draw(имя, атрибуты[, текст]) добавляет в каждый выбранный элемент
// фигуру SVG (svg, rect, ellipse, line, circle, text, title...) с атрибутами и текстом и возвращает новые фигуры.
(function ($) {
    $.fn.draw = function (name, attributes, text) {
        return this.map(function () {
            var shape = document.createElementNS("http://www.w3.org/2000/svg", name);
            $.each(attributes || {}, function (key, value) { shape.setAttribute(key, value); });
            if (text != null)
                shape.textContent = text;
            this.appendChild(shape);
            return shape;
        });
    };
})(jQuery);
