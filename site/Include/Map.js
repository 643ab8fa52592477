// Мнемосхема: примитивы, точки учета (цвет — состояние) и метки с последними данными в пределах RealMapBounds;
// масштаб колесом мыши, сдвиг перетаскиванием; изменения состояний и последних данных точек учета приходят
// от методов страницы по ключу CacheKey; панель навигации открывает страницы выбранной точки учета.
$(function () {
    var selectedId = null;
    setupNavigation(window.navBar, function () { return selectedId; }, {
        TableItem: "/Main/MeasurePointConsumptionTable.aspx?ObjectId={0}",
        GraphItem: "/Main/MeasurePointConsumptionGraph.aspx?ObjectId={0}",
        LastConsumptionItem: "/Main/LastConsumption.aspx?ObjectId={0}&ObjectType=" + ObjectType.MeasurePoint,
        ReportItem: function (id) { showReportWindow(ReportEntity.MeasurePoint, [id]); }
    });
    $(window.applyButton).on("click", function () { $(loadingPanel).show(); });
    if (!window.RealMapBounds)
        return;

    var canvas = $(mapCanvas), viewport = canvas.parent(), width = canvas.width(), height = canvas.height();
    var images = canvas.children(".map_image").each(function () { $(this).data("size", [$(this).width(), $(this).height()]); });
    var layer = canvas.draw("svg", { "class": "map_layer", viewBox: "0 0 " + width + " " + height, preserveAspectRatio: "none" });
    var decode = function (html) { return $("<textarea>").html(html).text(); };
    var color = function (argb) { return "rgba(" + [(argb >> 16) & 255, (argb >> 8) & 255, argb & 255, ((argb >>> 24) & 255) / 255].join(",") + ")"; };
    var Shape = { Rectangle: 2, Ellipse: 3, LineVertical: 4 };

    $.each(Primitives, function (i, p) {
        var style = { fill: color(p.fc), stroke: color(p.bc), "stroke-width": p.bw };
        if (p.tp == Shape.Rectangle)
            layer.draw("rect", $.extend(style, { x: p.x, y: p.y, width: p.dx, height: p.dy }));
        else if (p.tp == Shape.Ellipse)
            layer.draw("ellipse", $.extend(style, { cx: p.x + p.dx / 2, cy: p.y + p.dy / 2, rx: p.dx / 2, ry: p.dy / 2 }));
        else if (p.tp == Shape.LineVertical)
            layer.draw("line", $.extend(style, { x1: p.x + p.dx / 2, y1: p.y, x2: p.x + p.dx / 2, y2: p.y + p.dy }));
        else
            layer.draw("line", $.extend(style, { x1: p.x, y1: p.y + p.dy / 2, x2: p.x + p.dx, y2: p.y + p.dy / 2 }));
    });

    // Метка: шаблон temtx со значением параметра par ("{0}" или "{0:Fn}"; нет значения — "-").
    var labels = $.map(Labels, function (l) {
        layer.draw("rect", { x: l.x, y: l.y, width: l.dx, height: l.dy, fill: color(l.fc), stroke: color(l.bc), "stroke-width": l.bw });
        return { label: l, text: layer.draw("text", { x: l.x + [2, l.dx / 2, l.dx - 2][l.ta], y: l.y + l.dy / 2, "text-anchor": ["start", "middle", "end"][l.ta],
            "dominant-baseline": "middle", fill: color(l.fnc), "font-size": l.fns.replace(",", ".") + "pt" }, decode(l.tx)) };
    });
    var format = function (template, value) {
        return template.replace(/\{0(?::[Ff](\d+))?[^}]*\}/g, function (field, digits) {
            return value == null ? "-" : (digits ? value.toFixed(+digits) : String(value)).replace(".", ",");
        });
    };
    var setLastData = function (data) {
        $.each(labels, function (i, l) {
            if (l.label.id == data.id && l.label.par in data)
                l.text.text(format(decode(l.label.temtx), data[l.label.par]));
        });
    };

    var setState = function (id, state) {
        $.each(MeasurePointState, function (name, value) {
            layer.find(".map_point[data-id='" + id + "']").toggleClass("state_" + name, value == state);
        });
    };
    $.each(Points, function (i, p) {
        layer.draw("circle", { "class": "map_point", "data-id": p.id, cx: p.x + 8, cy: p.y + 8, r: 7 }).draw("title", {}, decode(p.tt));
        setState(p.id, p.st);
    });
    layer.on("click", ".map_point", function () {
        layer.find(".map_point").removeClass("selected");
        selectedId = $(this).addClass("selected").attr("data-id");
    });

    // Вся схема в окне; колесо мыши масштабирует вокруг указателя, перетаскивание сдвигает.
    var bounds = RealMapBounds[0], scale = Math.min(viewport.width() / bounds.width, viewport.height() / bounds.height);
    var left = (viewport.width() - bounds.width * scale) / 2 - bounds.x * scale, top = (viewport.height() - bounds.height * scale) / 2 - bounds.y * scale;
    var show = function () {
        canvas.css({ left: left, top: top, width: width * scale, height: height * scale });
        images.each(function () { $(this).css({ width: $(this).data("size")[0] * scale, height: $(this).data("size")[1] * scale }); });
    };
    viewport.on("mousewheel", function (e) {
        var factor = e.deltaY > 0 ? 1.25 : 0.8, x = e.pageX - viewport.offset().left, y = e.pageY - viewport.offset().top;
        left = x - (x - left) * factor;
        top = y - (y - top) * factor;
        scale *= factor;
        show();
        return false;
    });
    var drag = null;
    viewport.on("mousedown", function (e) { drag = { x: e.pageX - left, y: e.pageY - top }; return false; });
    $(document).on("mousemove", function (e) {
        if (drag) {
            left = e.pageX - drag.x;
            top = e.pageY - drag.y;
            show();
        }
    }).on("mouseup", function () { drag = null; });
    show();

    setInterval(function () {
        PageMethods.GetChangedMeasurePointStateList(CacheKey[0], function (states) { $.each(states || [], function (i, s) { setState(s.id, s.st); }); });
        PageMethods.GetChangedMeasurePointLastDataList(CacheKey[0], function (list) { $.each(list || [], function (i, data) { setLastData(data); }); });
    }, 10000);
});
