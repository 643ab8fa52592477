// Заменитель DevExpress.XtraCharts и DevExpress.XtraCharts.Web: диаграмма (серии, области, оси, заголовки), вывод в SVG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Web;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraCharts.Web
{
	/// <summary>
	/// Диаграмма на странице: серии, заголовки, диаграмма XY с областями и осями. Выводится встроенным SVG
	/// (области — друг под другом, легенда — снизу). Серии, области, оси и заголовки хранятся в ViewState.
	/// </summary>
	public class WebChartControl : WebControl, IDocumentSource
	{
		private static readonly object EventCustomDrawAxisLabel = new object();
		private static readonly string[] Palette = { "#4F81BD", "#C0504D", "#9BBB59", "#8064A2", "#4BACC6", "#F79646", "#2C4D75", "#772C2A", "#5F7530", "#4D3B62", "#276A7C", "#B65708" };

		private SeriesCollection series;
		private XYDiagram diagram = new XYDiagram();

		public WebChartControl() : base(HtmlTextWriterTag.Div)
		{
			series = new SeriesCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public SeriesCollection Series
		{
			get { return series; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ChartTitleCollection Titles { get; private set; } = new ChartTitleCollection();

		public Diagram Diagram
		{
			get { return diagram; }
		}

		/// <summary>Диаграмма как печатаемый компонент (для PrintableComponentLink).</summary>
		public WebChartControl Chart
		{
			get { return this; }
		}

		public event CustomDrawAxisLabelEventHandler CustomDrawAxisLabel
		{
			add { Events.AddHandler(EventCustomDrawAxisLabel, value); }
			remove { Events.RemoveHandler(EventCustomDrawAxisLabel, value); }
		}

		protected virtual void OnCustomDrawAxisLabel(CustomDrawAxisLabelEventArgs e)
		{
			((CustomDrawAxisLabelEventHandler)Events[EventCustomDrawAxisLabel])?.Invoke(this, e);
		}

		protected override object SaveViewState()
		{
			using (var stream = new MemoryStream())
			{
				using (var zip = new GZipStream(stream, CompressionMode.Compress))
					new BinaryFormatter().Serialize(zip, new object[] { series, Titles, diagram });
				return new Pair(base.SaveViewState(), stream.ToArray());
			}
		}

		protected override void LoadViewState(object savedState)
		{
			var pair = (Pair)savedState;
			base.LoadViewState(pair.First);
			using (var stream = new GZipStream(new MemoryStream((byte[])pair.Second), CompressionMode.Decompress))
			{
				var state = (object[])new BinaryFormatter().Deserialize(stream);
				series = (SeriesCollection)state[0];
				Titles = (ChartTitleCollection)state[1];
				diagram = (XYDiagram)state[2];
			}
			series.SetOwner(this);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write(CreateDrawing().ToSvg(ClientID, Width.Type == UnitType.Percentage));
		}

		private static float PixelSize(Unit unit, float defaultSize)
		{
			return unit.Type == UnitType.Pixel && unit.Value > 0 ? (float)unit.Value : defaultSize;
		}

		/// <summary>Рисунок диаграммы: заголовки, области с осями и линиями серий, легенда.</summary>
		internal ChartDrawing CreateDrawing()
		{
			float width = PixelSize(Width, 800), height = PixelSize(Height, 500);
			var drawing = new ChartDrawing(width, height);
			drawing.Rect(0, 0, width, height, Color.White);
			float top = 6;
			foreach (var title in Titles)
			{
				var size = title.Font != null ? title.Font.SizeInPoints * 96 / 72 : 24;
				foreach (var line in title.WordWrap ? ChartDrawing.Wrap(title.Text, width - 20, size) : new[] { title.Text })
				{
					top += size * 1.2f;
					drawing.Text(line, width / 2, top - size * 0.25f, size, StringAlignment.Center, Color.Black);
				}
				top += 4;
			}
			var visible = series.Where(item => item.Visible).ToList();
			if (visible.Count == 0)
			{
				drawing.Text("Нет данных для отображения", width / 2, (top + height) / 2, 14, StringAlignment.Center, Color.Gray);
				return drawing;
			}

			// Легенда: имена серий строками снизу.
			var legend = new List<Tuple<Series, float, int>>();
			float legendX = 10;
			var legendLines = 1;
			foreach (var item in visible)
			{
				var itemWidth = 30 + ChartDrawing.TextWidth(item.Name, 12);
				if (legendX + itemWidth > width - 10 && legendX > 10)
				{
					legendX = 10;
					legendLines++;
				}
				legend.Add(Tuple.Create(item, legendX, legendLines));
				legendX += itemWidth;
			}
			var legendTop = height - 8 - legendLines * 18;
			foreach (var item in legend)
			{
				var y = legendTop + (item.Item3 - 1) * 18 + 9;
				drawing.Line(ColorOf(item.Item1), 3, RectangleF.Empty, new PointF(item.Item2, y), new PointF(item.Item2 + 20, y));
				drawing.Text(item.Item1.Name, item.Item2 + 25, y + 4, 12, StringAlignment.Near, Color.Black);
			}

			// Области: основная (если в ней есть серии или других нет), затем дополнительные.
			var data = visible.ToDictionary(item => item, item => item.GetPoints());
			var panes = new List<XYDiagramPane>();
			if (visible.Any(item => ViewOf(item).Pane == null) || diagram.Panes.Count == 0)
				panes.Add(null);
			panes.AddRange(diagram.Panes);
			const float gap = 10;
			var paneHeight = (legendTop - 8 - top - gap * (panes.Count - 1)) / panes.Count;
			for (var i = 0; i < panes.Count; i++)
			{
				var paneSeries = visible.Where(item => ViewOf(item).Pane == panes[i]).ToList();
				var axesX = paneSeries.Select(item => ViewOf(item).AxisX).Distinct().ToList();
				var axesY = paneSeries.Select(item => ViewOf(item).AxisY).Distinct().ToList();
				if (axesX.Count == 0)
					axesX.Add(diagram.AxisX);
				if (axesY.Count == 0)
					axesY.Add(diagram.AxisY);
				float paneTop = top + i * (paneHeight + gap), paneBottom = paneTop + paneHeight;
				var plotBottom = paneBottom - axesX.Sum(axis => axis.Tickmarks.Length + 18 + (axis.Title.Visible ? 18 : 0));
				var scalesY = axesY.Select(axis => CreateScale(axis, visible.Where(item => ViewOf(item).AxisY == axis).SelectMany(item => data[item]).Select(point => point.Value), false, (plotBottom - paneTop - 8) / 40)).ToList();
				var left = 10 + scalesY.Sum(scale => scale.Axis.Tickmarks.Length + 6 + scale.Labels.Max(label => ChartDrawing.TextWidth(label, 11)) + (scale.Axis.Title.Visible ? 20 : 0));
				var plot = new RectangleF(left, paneTop + 8, width - 20 - left, Math.Max(10, plotBottom - paneTop - 8));
				var scalesX = axesX.Select(axis => CreateScale(axis, visible.Where(item => ViewOf(item).AxisX == axis).SelectMany(item => data[item]).Select(point => point.Key), true, plot.Width / 75)).ToList();
				drawing.Rect(plot.X, plot.Y, plot.Width, plot.Height, Color.FromArgb(250, 250, 252));
				float offset = 0;
				foreach (var scale in scalesY)
					offset = DrawAxis(drawing, scale, plot, offset);
				offset = 0;
				foreach (var scale in scalesX)
					offset = DrawAxis(drawing, scale, plot, offset);
				foreach (var item in paneSeries)
					DrawSeries(drawing, item, data[item], scalesX[axesX.IndexOf(ViewOf(item).AxisX)], scalesY[axesY.IndexOf(ViewOf(item).AxisY)], plot);
			}
			return drawing;
		}

		private Color ColorOf(Series item)
		{
			return ColorTranslator.FromHtml(Palette[series.IndexOf(item) % Palette.Length]);
		}

		private static LineSeriesView ViewOf(Series item)
		{
			return item.View as LineSeriesView ?? new LineSeriesView();
		}

		/// <summary>Шкала оси: диапазон (заданный или по данным), деления и их подписи (через событие CustomDrawAxisLabel).</summary>
		private AxisScale CreateScale(AxisBase axis, IEnumerable<object> values, bool argument, float maxTicks)
		{
			var range = new[] { axis.VisualRange, axis.Range, axis.WholeRange }.FirstOrDefault(item => !item.Auto && item.MinValue != null && item.MaxValue != null);
			var numbers = values.Where(value => value != null).ToList();
			var scale = new AxisScale(axis) { IsDate = range != null ? range.MinValue is DateTime : numbers.FirstOrDefault() is DateTime };
			if (range != null)
			{
				scale.Min = scale.ToNumber(range.MinValue);
				scale.Max = scale.ToNumber(range.MaxValue);
			}
			else if (numbers.Count > 0)
			{
				scale.Min = numbers.Min(value => scale.ToNumber(value));
				scale.Max = numbers.Max(value => scale.ToNumber(value));
				if (!argument)
				{
					scale.Min = Math.Min(0, scale.Min);
					scale.Max = Math.Max(0, scale.Max);
				}
			}
			else
				scale.Max = scale.IsDate ? 86400 + (scale.Min = Math.Floor(scale.ToNumber(DateTime.Today))) : 1;
			if (scale.Max <= scale.Min)
				scale.Max = scale.Min + (scale.IsDate ? 86400 : 1);
			maxTicks = Math.Max(2, maxTicks);
			if (scale.IsDate)
				scale.SetDateTicks((int)maxTicks, axis is AxisXBase ? ((AxisXBase)axis).DateTimeGridAlignment : DateTimeMeasurementUnit.Second);
			else
				scale.SetNumberTicks((int)maxTicks, range == null);
			foreach (var tick in scale.Ticks)
			{
				var value = scale.ToValue(tick);
				var item = new AxisLabelItem(axis, value, scale.Format(tick));
				OnCustomDrawAxisLabel(new CustomDrawAxisLabelEventArgs(item));
				scale.Labels.Add(item.Text ?? "");
			}
			if (scale.Labels.Count == 0)
				scale.Labels.Add("");
			return scale;
		}

		/// <summary>Рисует ось (Y — слева, X — снизу) со сдвигом от области построения; возвращает следующий сдвиг.</summary>
		private static float DrawAxis(ChartDrawing drawing, AxisScale scale, RectangleF plot, float offset)
		{
			var axis = scale.Axis;
			var isX = axis is AxisXBase;
			var tick = axis.Tickmarks.Length;
			var inner = axis.Tickmarks.CrossAxis ? tick / 2f : 0;
			var color = Color.FromArgb(120, 120, 120);
			var position = isX ? plot.Bottom + offset : plot.Left - offset;
			if (isX)
				drawing.Line(color, 1, RectangleF.Empty, new PointF(plot.Left, position), new PointF(plot.Right, position));
			else
				drawing.Line(color, 1, RectangleF.Empty, new PointF(position, plot.Top), new PointF(position, plot.Bottom));
			float labelsSize = 0;
			for (var i = 0; i < scale.Ticks.Count; i++)
			{
				var at = scale.Map(scale.Ticks[i], isX ? plot.Left : plot.Bottom, isX ? plot.Width : -plot.Height);
				if (isX)
				{
					if (axis.GridLines.Visible && offset == 0)
						drawing.Line(Color.FromArgb(225, 225, 225), 1, RectangleF.Empty, new PointF(at, plot.Top), new PointF(at, plot.Bottom));
					drawing.Line(color, 1, RectangleF.Empty, new PointF(at, position - inner), new PointF(at, position + tick - inner));
					drawing.Text(scale.Labels[i], at, position + tick - inner + 13, 11, StringAlignment.Center, Color.Black);
				}
				else
				{
					if (axis.GridLines.Visible && offset == 0)
						drawing.Line(Color.FromArgb(225, 225, 225), 1, RectangleF.Empty, new PointF(plot.Left, at), new PointF(plot.Right, at));
					drawing.Line(color, 1, RectangleF.Empty, new PointF(position + inner, at), new PointF(position - tick + inner, at));
					drawing.Text(scale.Labels[i], position - tick + inner - 4, at + 4, 11, StringAlignment.Far, Color.Black);
					labelsSize = Math.Max(labelsSize, ChartDrawing.TextWidth(scale.Labels[i], 11));
				}
			}
			if (axis.Tickmarks.MinorVisible && scale.Ticks.Count > 1)
			{
				for (var i = 0; i + 1 < scale.Ticks.Count; i++)
				{
					var at = scale.Map((scale.Ticks[i] + scale.Ticks[i + 1]) / 2, isX ? plot.Left : plot.Bottom, isX ? plot.Width : -plot.Height);
					drawing.Line(color, 1, RectangleF.Empty, isX ? new PointF(at, position) : new PointF(position, at), isX ? new PointF(at, position + tick / 2f) : new PointF(position - tick / 2f, at));
				}
			}
			var size = isX ? tick + 18 : tick + 6 + labelsSize;
			if (axis.Title.Visible)
			{
				if (isX)
					drawing.Text(axis.Title.Text, (plot.Left + plot.Right) / 2, position + size + 14, 12, StringAlignment.Center, Color.Black);
				else
					drawing.Text(axis.Title.Text, position - size - 6, (plot.Top + plot.Bottom) / 2, 12, StringAlignment.Center, Color.Black, true);
				size += isX ? 18 : 20;
			}
			return offset + size;
		}

		/// <summary>Рисует серию: ломаная по точкам (пустые значения разрывают линию), маркеры, подписи значений.</summary>
		private void DrawSeries(ChartDrawing drawing, Series item, List<KeyValuePair<object, object>> points, AxisScale scaleX, AxisScale scaleY, RectangleF plot)
		{
			var view = ViewOf(item);
			var color = ColorOf(item);
			var line = new List<PointF>();
			foreach (var point in points.OrderBy(point => scaleX.ToNumber(point.Key)).Concat(new[] { new KeyValuePair<object, object>(null, null) }))
			{
				if (point.Value == null)
				{
					if (line.Count > 0)
						drawing.Line(color, view.LineStyle.Thickness, plot, line.ToArray()).Title = item.Name;
					line.Clear();
					continue;
				}
				var at = new PointF(scaleX.Map(scaleX.ToNumber(point.Key), plot.Left, plot.Width), scaleY.Map(scaleY.ToNumber(point.Value), plot.Bottom, -plot.Height));
				line.Add(at);
				if (view.LineMarkerOptions.Visible)
					drawing.Circle(at, 3, color, plot);
				if (item.Label.Visible)
					drawing.Text(scaleY.ToNumber(point.Value).ToString("0.##"), at.X, at.Y - 6, 10, StringAlignment.Center, Color.Black).Clip = plot;
			}
		}

		/// <summary>Для печати: рисунок диаграммы, а для форматов без рисунков — заголовки и таблица значений серий.</summary>
		IEnumerable<DocumentRow> IDocumentSource.CreateRows(PrintingSystem ps)
		{
			var drawing = CreateDrawing();
			var scale = Math.Min(1, Math.Min(ps.ContentWidth / drawing.Width, ps.ContentHeight / drawing.Height));
			yield return new DocumentRow { Drawing = drawing, Height = drawing.Height * scale };
			foreach (var title in Titles)
				yield return TextRow(title.Text, 16, true, ps.ContentWidth);
			var visible = series.Where(item => item.Visible).ToList();
			var points = visible.Select(item => item.GetPoints().Where(point => point.Key != null).GroupBy(point => point.Key).ToDictionary(group => group.Key, group => group.First().Value)).ToList();
			var arguments = points.SelectMany(item => item.Keys).Distinct().OrderBy(key => key is DateTime ? ((DateTime)key).Ticks : Convert.ToDouble(key, CultureInfo.InvariantCulture)).ToList();
			var isDate = arguments.FirstOrDefault() is DateTime;
			var first = 140f;
			var other = visible.Count == 0 ? 0 : Math.Min(160, Math.Max(80, (ps.ContentWidth - first) / visible.Count));
			var header = new DocumentRow { IsTable = true, OnlyWithoutPictures = true };
			header.Cells.Add(new DocumentCell(isDate ? "Дата" : "Аргумент", null, 0, 0, first) { Bold = true, Border = true, Alignment = StringAlignment.Center });
			for (var i = 0; i < visible.Count; i++)
				header.Cells.Add(new DocumentCell(visible[i].Name, null, i + 1, first + i * other, other) { Bold = true, Border = true, Alignment = StringAlignment.Center });
			header.FitText();
			yield return header;
			foreach (var argument in arguments)
			{
				var row = new DocumentRow { IsTable = true, OnlyWithoutPictures = true };
				row.Cells.Add(new DocumentCell(isDate ? ((DateTime)argument).ToString("dd.MM.yyyy HH:mm") : Convert.ToString(argument), argument, 0, 0, first) { Border = true });
				for (var i = 0; i < visible.Count; i++)
				{
					object value;
					points[i].TryGetValue(argument, out value);
					var number = value == null ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
					row.Cells.Add(new DocumentCell(number.HasValue ? number.Value.ToString("N2") : "", number, i + 1, first + i * other, other) { Border = true, Alignment = StringAlignment.Far, Format = "#,##0.00" });
				}
				row.FitText();
				yield return row;
			}
		}

		private static DocumentRow TextRow(string text, float size, bool bold, float width)
		{
			var row = new DocumentRow { OnlyWithoutPictures = true };
			row.Cells.Add(new DocumentCell(text, null, 0, 0, width) { FontSize = size, Bold = bold });
			row.FitText();
			return row;
		}
	}
}

namespace DevExpress.XtraCharts
{
	#region Серии

	/// <summary>
	/// Серия: точки из DataSource (аргумент — поле ArgumentDataMember, значение — первое поле ValueDataMembers;
	/// нет поля или пустое значение — пустая точка) или добавленные в Points.
	/// </summary>
	[Serializable]
	public class Series
	{
		private SeriesViewBase view;

		[NonSerialized]
		private object dataSource;

		public Series() : this("", ViewType.Line) { }

		/// <summary>
		/// The viewType argument is ignored, and every series gets a LineSeriesView. In DevExpress,
		/// this constructor creates a view of the given type.
		/// </summary>
		public Series(string name, ViewType viewType)
		{
			Name = name;
			View = new LineSeriesView();
		}

		public string Name { get; set; }

		public bool Visible { get; set; } = true;

		public object DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}

		public string ArgumentDataMember { get; set; } = "";

		public List<string> ValueDataMembers { get; } = new List<string>();

		/// <summary>Поля значений для разметки страницы (через точку с запятой).</summary>
		public string ValueDataMembersSerializable
		{
			get { return string.Join(";", ValueDataMembers); }
			set
			{
				ValueDataMembers.Clear();
				ValueDataMembers.AddRange((value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		/// <summary>Тип шкалы аргументов (при выводе шкала дат выбирается по значениям аргументов).</summary>
		public ScaleType ArgumentScaleType { get; set; } = ScaleType.Numerical;

		/// <summary>
		/// ValueScaleType is stored but never read when drawing. The value axis treats numbers as
		/// dates only when the values themselves are DateTime. In DevExpress, this property decides
		/// how series values are interpreted.
		/// </summary>
		public ScaleType ValueScaleType { get; set; } = ScaleType.Numerical;

		public SeriesLabelBase Label { get; } = new SeriesLabelBase();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public SeriesPointCollection Points { get; } = new SeriesPointCollection();

		public SeriesViewBase View
		{
			get { return view; }
			set
			{
				view = value;
				if (view != null)
					view.Series = this;
			}
		}

		/// <summary>Диаграмма, в которую добавлена серия.</summary>
		[field: NonSerialized]
		internal WebChartControl Owner { get; set; }

		/// <summary>Точки серии: аргумент и значение (null — пустая точка).</summary>
		internal List<KeyValuePair<object, object>> GetPoints()
		{
			var points = Points.Select(point => new KeyValuePair<object, object>(point.Argument, point.Values.Length > 0 ? (object)point.Values[0] : null)).ToList();
			var listSource = dataSource as IListSource;
			var items = listSource != null ? listSource.GetList() : dataSource as IEnumerable;
			if (items == null || ArgumentDataMember.Length == 0 || ValueDataMembers.Count == 0)
				return points;
			foreach (var item in items)
			{
				var properties = TypeDescriptor.GetProperties(item);
				var argument = properties.Find(ArgumentDataMember, true)?.GetValue(item);
				var value = properties.Find(ValueDataMembers[0], true)?.GetValue(item);
				if (argument != null && argument != DBNull.Value)
					points.Add(new KeyValuePair<object, object>(argument, value == DBNull.Value ? null : value));
			}
			return points;
		}
	}

	[Serializable]
	public class SeriesCollection : Collection<Series>
	{
		[NonSerialized]
		private WebChartControl owner;

		internal SeriesCollection(WebChartControl owner)
		{
			this.owner = owner;
		}

		internal void SetOwner(WebChartControl chart)
		{
			owner = chart;
			foreach (var item in this)
				item.Owner = chart;
		}

		protected override void InsertItem(int index, Series item)
		{
			base.InsertItem(index, item);
			item.Owner = owner;
		}

		protected override void SetItem(int index, Series item)
		{
			base.SetItem(index, item);
			item.Owner = owner;
		}
	}

	/// <summary>Точка серии, добавленная в коде: аргумент и значения.</summary>
	[Serializable]
	public class SeriesPoint
	{
		public SeriesPoint(object argument, params double[] values)
		{
			Argument = argument;
			Values = values ?? new double[0];
		}

		public object Argument { get; }

		public double[] Values { get; }
	}

	[Serializable]
	public class SeriesPointCollection : Collection<SeriesPoint>
	{
		internal SeriesPointCollection() { }
	}

	/// <summary>Подписи значений точек серии.</summary>
	[Serializable]
	public class SeriesLabelBase
	{
		internal SeriesLabelBase() { }

		public bool Visible { get; set; } = true;
	}

	/// <summary>Вид серии.</summary>
	[Serializable]
	public abstract class SeriesViewBase
	{
		/// <summary>Серия, которой принадлежит вид.</summary>
		internal Series Series { get; set; }
	}

	/// <summary>Линия на диаграмме XY: область, оси, толщина линии, маркеры.</summary>
	[Serializable]
	public class LineSeriesView : SeriesViewBase
	{
		private AxisXBase axisX;
		private AxisYBase axisY;

		public LineStyle LineStyle { get; } = new LineStyle();

		public Marker LineMarkerOptions { get; } = new Marker();

		/// <summary>Область диаграммы; null — основная.</summary>
		public XYDiagramPane Pane { get; set; }

		private XYDiagram Diagram
		{
			get { return Series?.Owner?.Diagram as XYDiagram; }
		}

		/// <summary>Ось X; по умолчанию основная ось диаграммы.</summary>
		public AxisXBase AxisX
		{
			get { return axisX ?? Diagram?.AxisX ?? (axisX = new AxisXBase("Primary AxisX")); }
			set { axisX = value; }
		}

		/// <summary>Ось Y; по умолчанию основная ось диаграммы.</summary>
		public AxisYBase AxisY
		{
			get { return axisY ?? Diagram?.AxisY ?? (axisY = new AxisYBase("Primary AxisY")); }
			set { axisY = value; }
		}
	}

	[Serializable]
	public class LineStyle
	{
		internal LineStyle() { }

		public int Thickness { get; set; } = 2;
	}

	/// <summary>Маркеры точек.</summary>
	[Serializable]
	public class Marker
	{
		internal Marker() { }

		public bool Visible { get; set; } = true;
	}

	public enum ViewType
	{
		Line
	}

	public enum ScaleType
	{
		Numerical,
		DateTime
	}

	#endregion

	#region Диаграмма, области

	[Serializable]
	public abstract class Diagram
	{
	}

	/// <summary>Двумерная диаграмма XY: основные оси, дополнительные области и оси.</summary>
	[Serializable]
	public class XYDiagram2D : Diagram
	{
		internal XYDiagram2D() { }

		/// <summary>
		/// The primary axes are internal in this stub, so page code cannot reach them through the
		/// diagram. In DevExpress, XYDiagram.AxisX and AxisY are public.
		/// </summary>
		internal AxisXBase AxisX { get; } = new AxisXBase("Primary AxisX");

		internal AxisYBase AxisY { get; } = new AxisYBase("Primary AxisY");

		public XYDiagramPaneCollection Panes { get; } = new XYDiagramPaneCollection();

		public SecondaryAxisXCollection SecondaryAxesX { get; } = new SecondaryAxisXCollection();

		public SecondaryAxisYCollection SecondaryAxesY { get; } = new SecondaryAxisYCollection();
	}

	[Serializable]
	public class XYDiagram : XYDiagram2D
	{
		internal XYDiagram() { }
	}

	/// <summary>Дополнительная область диаграммы.</summary>
	[Serializable]
	public class XYDiagramPane
	{
		public XYDiagramPane(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[Serializable]
	public class XYDiagramPaneCollection : Collection<XYDiagramPane>
	{
		internal XYDiagramPaneCollection() { }

		/// <summary>Область с заданным именем; null, если такой нет.</summary>
		public XYDiagramPane GetPaneByName(string name)
		{
			return this.FirstOrDefault(pane => pane.Name == name);
		}
	}

	#endregion

	#region Оси

	/// <summary>Ось диаграммы.</summary>
	[Serializable]
	public abstract class AxisBase
	{
		internal AxisBase(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public AxisAlignment Alignment { get; set; } = AxisAlignment.Near;

		public GridLines GridLines { get; } = new GridLines();

		public Tickmarks Tickmarks { get; } = new Tickmarks();

		public AxisTitle Title { get; } = new AxisTitle();

		public AxisRange Range { get; } = new AxisRange();

		/// <summary>Видимый диапазон оси.</summary>
		public AxisRange VisualRange { get; } = new AxisRange();

		/// <summary>Полный диапазон оси.</summary>
		public AxisRange WholeRange { get; } = new AxisRange();
	}

	/// <summary>Ось X (аргументов); линии сетки по умолчанию скрыты.</summary>
	[Serializable]
	public class AxisXBase : AxisBase
	{
		internal AxisXBase(string name) : base(name)
		{
			GridLines.Visible = false;
		}

		/// <summary>Единица измерения дат на оси.</summary>
		public DateTimeMeasurementUnit DateTimeMeasureUnit { get; set; } = DateTimeMeasurementUnit.Day;

		/// <summary>Наименьший шаг делений и линий сетки для дат.</summary>
		public DateTimeMeasurementUnit DateTimeGridAlignment { get; set; } = DateTimeMeasurementUnit.Day;
	}

	/// <summary>Ось Y (значений).</summary>
	[Serializable]
	public class AxisYBase : AxisBase
	{
		internal AxisYBase(string name) : base(name) { }
	}

	[Serializable]
	public class SecondaryAxisX : AxisXBase
	{
		public SecondaryAxisX(string name) : base(name) { }
	}

	[Serializable]
	public class SecondaryAxisY : AxisYBase
	{
		public SecondaryAxisY(string name) : base(name) { }
	}

	[Serializable]
	public class SecondaryAxisXCollection : Collection<SecondaryAxisX>
	{
		internal SecondaryAxisXCollection() { }

		/// <summary>Ось с заданным именем; null, если такой нет.</summary>
		public SecondaryAxisX GetAxisByName(string name)
		{
			return this.FirstOrDefault(axis => axis.Name == name);
		}
	}

	[Serializable]
	public class SecondaryAxisYCollection : Collection<SecondaryAxisY>
	{
		internal SecondaryAxisYCollection() { }

		/// <summary>Ось с заданным именем; null, если такой нет.</summary>
		public SecondaryAxisY GetAxisByName(string name)
		{
			return this.FirstOrDefault(axis => axis.Name == name);
		}
	}

	[Serializable]
	public class GridLines
	{
		internal GridLines() { }

		public bool Visible { get; set; } = true;
	}

	/// <summary>Деления оси.</summary>
	[Serializable]
	public class Tickmarks
	{
		internal Tickmarks() { }

		/// <summary>Деления пересекают ось.</summary>
		public bool CrossAxis { get; set; }

		public int Length { get; set; } = 5;

		public bool MinorVisible { get; set; } = true;
	}

	[Serializable]
	public class AxisTitle
	{
		internal AxisTitle() { }

		public bool Visible { get; set; }

		public string Text { get; set; } = "";
	}

	/// <summary>Диапазон оси: автоматический или заданный границами.</summary>
	[Serializable]
	public class AxisRange
	{
		internal AxisRange() { }

		public bool Auto { get; set; } = true;

		/// <summary>
		/// MinValue and MaxValue are internal and can only be set together through SetMinMaxValues.
		/// In DevExpress, these range bounds are public properties.
		/// </summary>
		internal object MinValue { get; private set; }

		internal object MaxValue { get; private set; }

		public void SetMinMaxValues(object minValue, object maxValue)
		{
			MinValue = minValue;
			MaxValue = maxValue;
			Auto = false;
		}
	}

	public enum AxisAlignment
	{
		Near
	}

	public enum DateTimeMeasurementUnit
	{
		Second,
		Hour,
		Day,
		Month
	}

	/// <summary>Шкала оси при выводе: диапазон в числах (даты — в секундах), деления и подписи.</summary>
	internal class AxisScale
	{
		internal AxisScale(AxisBase axis)
		{
			Axis = axis;
		}

		internal AxisBase Axis { get; }
		internal bool IsDate { get; set; }
		internal double Min { get; set; }
		internal double Max { get; set; }
		internal List<double> Ticks { get; } = new List<double>();
		internal List<string> Labels { get; } = new List<string>();
		private string format = "0.##";

		internal double ToNumber(object value)
		{
			return value is DateTime ? ((DateTime)value).Ticks / (double)TimeSpan.TicksPerSecond : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		internal object ToValue(double number)
		{
			return IsDate ? (object)new DateTime((long)Math.Round(number) * TimeSpan.TicksPerSecond) : number;
		}

		internal string Format(double number)
		{
			return IsDate ? ((DateTime)ToValue(number)).ToString(format) : number.ToString(format);
		}

		/// <summary>Координата значения: start + доля диапазона * length.</summary>
		internal float Map(double number, float start, float length)
		{
			return (float)(start + (number - Min) / (Max - Min) * length);
		}

		/// <summary>Деления чисел с «круглым» шагом; автоматический диапазон расширяется до делений.</summary>
		internal void SetNumberTicks(int maxTicks, bool extend)
		{
			var raw = (Max - Min) / maxTicks;
			var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
			var step = new[] { 1, 2, 2.5, 5, 10 }.Select(factor => factor * magnitude).First(value => value >= raw * 0.999);
			if (extend)
			{
				Min = Math.Floor(Min / step) * step;
				Max = Math.Ceiling(Max / step) * step;
			}
			for (var tick = Math.Ceiling(Min / step - 1e-9) * step; tick <= Max + step * 1e-9; tick += step)
				Ticks.Add(Math.Abs(tick) < step * 1e-9 ? 0 : tick);
			var decimals = 0;
			while (decimals < 10 && Math.Abs(step * Math.Pow(10, decimals) - Math.Round(step * Math.Pow(10, decimals))) > 1e-6)
				decimals++;
			format = "0" + (decimals > 0 ? "." + new string('0', decimals) : "");
		}

		/// <summary>Деления дат: наименьший шаг, не мельче выравнивания сетки, при котором делений не больше maxTicks.</summary>
		internal void SetDateTicks(int maxTicks, DateTimeMeasurementUnit alignment)
		{
			var smallest = alignment == DateTimeMeasurementUnit.Month ? 2678400 : alignment == DateTimeMeasurementUnit.Day ? 86400 : alignment == DateTimeMeasurementUnit.Hour ? 3600 : 1;
			var seconds = new[] { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400, 172800, 604800, 1209600 };
			var step = seconds.FirstOrDefault(value => value >= smallest && (Max - Min) / value <= maxTicks);
			var start = (DateTime)ToValue(Min);
			if (step > 0)
			{
				var first = step >= 86400 ? start.Date : start.Date.AddSeconds(Math.Floor(start.TimeOfDay.TotalSeconds / step) * step);
				for (var tick = ToNumber(first); tick <= Max; tick += step)
					if (tick >= Min)
						Ticks.Add(tick);
				format = step >= 86400 ? "dd.MM.yyyy" : Max - Min > 86400 ? "dd.MM HH:mm" : step >= 60 ? "HH:mm" : "HH:mm:ss";
				return;
			}
			var months = new[] { 1, 2, 3, 6, 12, 24, 60, 120 }.FirstOrDefault(value => (Max - Min) / (value * 2629800.0) <= maxTicks);
			months = months == 0 ? 1200 : months;
			var month = new DateTime(start.Year, 1, 1);
			for (; ToNumber(month) <= Max; month = month.AddMonths(months))
				if (ToNumber(month) >= Min)
					Ticks.Add(ToNumber(month));
			format = months >= 12 ? "yyyy" : "MMM yyyy";
		}
	}

	#endregion

	#region Заголовки, события

	[Serializable]
	public class ChartTitle
	{
		public string Text { get; set; } = "";

		public Font Font { get; set; }

		public bool WordWrap { get; set; }
	}

	[Serializable]
	public class ChartTitleCollection : Collection<ChartTitle>
	{
		internal ChartTitleCollection() { }
	}

	public delegate void CustomDrawAxisLabelEventHandler(object sender, CustomDrawAxisLabelEventArgs e);

	/// <summary>Данные события CustomDrawAxisLabel: подпись на оси.</summary>
	public class CustomDrawAxisLabelEventArgs : EventArgs
	{
		internal CustomDrawAxisLabelEventArgs(AxisLabelItem item)
		{
			Item = item;
		}

		public AxisLabelItem Item { get; }
	}

	/// <summary>Подпись на оси: ось, значение и текст.</summary>
	public class AxisLabelItem
	{
		internal AxisLabelItem(AxisBase axis, object axisValue, string text)
		{
			Axis = axis;
			AxisValue = axisValue;
			Text = text;
		}

		public AxisBase Axis { get; }

		public object AxisValue { get; }

		public string Text { get; set; }
	}

	#endregion

	#region Рисунок диаграммы

	internal enum ChartShapeKind
	{
		Line,
		Rect,
		Circle,
		Text
	}

	/// <summary>Фигура рисунка: ломаная, закрашенный прямоугольник (точка и размер), круг (центр, радиус — Thickness) или текст.</summary>
	internal class ChartShape
	{
		internal ChartShapeKind Kind { get; set; }
		internal PointF[] Points { get; set; }
		internal Color Color { get; set; }
		internal float Thickness { get; set; } = 1;
		internal string Text { get; set; }
		internal float FontSize { get; set; }
		internal bool Bold { get; set; }
		internal StringAlignment Anchor { get; set; }
		/// <summary>Текст повернут на 90° против часовой стрелки.</summary>
		internal bool Vertical { get; set; }
		/// <summary>Область отсечения; пустая — без отсечения.</summary>
		internal RectangleF Clip { get; set; }
		/// <summary>Всплывающая подсказка.</summary>
		internal string Title { get; set; }
	}

	/// <summary>Рисунок диаграммы в пикселях: фигуры по порядку; выводится в SVG (страница) и в PDF.</summary>
	internal class ChartDrawing
	{
		internal ChartDrawing(float width, float height)
		{
			Width = width;
			Height = height;
		}

		internal float Width { get; }
		internal float Height { get; }
		internal List<ChartShape> Shapes { get; } = new List<ChartShape>();

		/// <summary>Примерная ширина текста.</summary>
		internal static float TextWidth(string text, float size)
		{
			return (text ?? "").Length * size * 0.6f;
		}

		internal static IEnumerable<string> Wrap(string text, float width, float size)
		{
			var line = "";
			foreach (var word in (text ?? "").Split(' '))
			{
				if (line.Length > 0 && TextWidth(line + " " + word, size) > width)
				{
					yield return line;
					line = word;
				}
				else
					line = line.Length > 0 ? line + " " + word : word;
			}
			yield return line;
		}

		internal ChartShape Add(ChartShape shape)
		{
			Shapes.Add(shape);
			return shape;
		}

		internal ChartShape Line(Color color, float thickness, RectangleF clip, params PointF[] points)
		{
			return Add(new ChartShape { Kind = ChartShapeKind.Line, Color = color, Thickness = thickness, Clip = clip, Points = points });
		}

		internal ChartShape Rect(float x, float y, float width, float height, Color color)
		{
			return Add(new ChartShape { Kind = ChartShapeKind.Rect, Color = color, Points = new[] { new PointF(x, y), new PointF(width, height) } });
		}

		internal ChartShape Circle(PointF center, float radius, Color color, RectangleF clip)
		{
			return Add(new ChartShape { Kind = ChartShapeKind.Circle, Color = color, Thickness = radius, Clip = clip, Points = new[] { center } });
		}

		internal ChartShape Text(string text, float x, float y, float size, StringAlignment anchor, Color color, bool vertical = false)
		{
			return Add(new ChartShape { Kind = ChartShapeKind.Text, Text = text ?? "", FontSize = size, Anchor = anchor, Color = color, Vertical = vertical, Points = new[] { new PointF(x, y) } });
		}

		/// <summary>SVG рисунка; id — префикс идентификаторов областей отсечения.</summary>
		internal string ToSvg(string id, bool fitWidth)
		{
			var svg = new StringBuilder();
			var clips = new List<RectangleF>();
			svg.AppendFormat(CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {2} {3}\" font-family=\"Tahoma, Arial, sans-serif\">",
				fitWidth ? "100%" : Width.ToString(CultureInfo.InvariantCulture), fitWidth ? "100%" : Height.ToString(CultureInfo.InvariantCulture), Width, Height);
			foreach (var shape in Shapes)
			{
				var clip = "";
				if (!shape.Clip.IsEmpty)
				{
					if (!clips.Contains(shape.Clip))
					{
						clips.Add(shape.Clip);
						svg.AppendFormat(CultureInfo.InvariantCulture, "<clipPath id=\"{0}_clip{1}\"><rect x=\"{2:0.#}\" y=\"{3:0.#}\" width=\"{4:0.#}\" height=\"{5:0.#}\"/></clipPath>",
							id, clips.Count - 1, shape.Clip.X, shape.Clip.Y, shape.Clip.Width, shape.Clip.Height);
					}
					clip = string.Format(" clip-path=\"url(#{0}_clip{1})\"", id, clips.IndexOf(shape.Clip));
				}
				var color = ColorTranslator.ToHtml(Color.FromArgb(shape.Color.R, shape.Color.G, shape.Color.B));
				var title = shape.Title != null ? "<title>" + SecurityElement.Escape(shape.Title) + "</title>" : "";
				var p = shape.Points[0];
				switch (shape.Kind)
				{
					case ChartShapeKind.Line:
						svg.AppendFormat(CultureInfo.InvariantCulture, "<polyline fill=\"none\" stroke=\"{0}\" stroke-width=\"{1}\" stroke-linejoin=\"round\"{2} points=\"{3}\">{4}</polyline>",
							color, shape.Thickness, clip, string.Join(" ", shape.Points.Select(point => string.Format(CultureInfo.InvariantCulture, "{0:0.#},{1:0.#}", point.X, point.Y))), title);
						break;
					case ChartShapeKind.Rect:
						svg.AppendFormat(CultureInfo.InvariantCulture, "<rect x=\"{0:0.#}\" y=\"{1:0.#}\" width=\"{2:0.#}\" height=\"{3:0.#}\" fill=\"{4}\"/>", p.X, p.Y, shape.Points[1].X, shape.Points[1].Y, color);
						break;
					case ChartShapeKind.Circle:
						svg.AppendFormat(CultureInfo.InvariantCulture, "<circle cx=\"{0:0.#}\" cy=\"{1:0.#}\" r=\"{2}\" fill=\"{3}\"{4}/>", p.X, p.Y, shape.Thickness, color, clip);
						break;
					case ChartShapeKind.Text:
						svg.AppendFormat(CultureInfo.InvariantCulture, "<text x=\"{0:0.#}\" y=\"{1:0.#}\" font-size=\"{2:0.#}\" fill=\"{3}\" text-anchor=\"{4}\"{5}{6}{7}>{8}</text>",
							p.X, p.Y, shape.FontSize, color, shape.Anchor == StringAlignment.Center ? "middle" : shape.Anchor == StringAlignment.Far ? "end" : "start",
							shape.Bold ? " font-weight=\"bold\"" : "", shape.Vertical ? string.Format(CultureInfo.InvariantCulture, " transform=\"rotate(-90 {0:0.#} {1:0.#})\"", p.X, p.Y) : "", clip, SecurityElement.Escape(shape.Text));
						break;
				}
			}
			return svg.Append("</svg>").ToString();
		}
	}

	#endregion
}
