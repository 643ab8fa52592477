// Заменитель DevExpress.XtraCharts и DevExpress.XtraCharts.Web: диаграмма (серии, области, оси, заголовки).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts.Web
{
	/// <summary>Диаграмма на странице: серии, заголовки, диаграмма XY. Вывод в SVG еще не сделан.</summary>
	public class WebChartControl : WebControl
	{
		private static readonly object EventCustomDrawAxisLabel = new object();

		public WebChartControl() : base(HtmlTextWriterTag.Div) { }

		public SeriesCollection Series { get; } = new SeriesCollection();

		public ChartTitleCollection Titles { get; } = new ChartTitleCollection();

		public Diagram Diagram { get; } = new XYDiagram();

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

		protected override void Render(HtmlTextWriter writer)
		{
			throw new NotImplementedException("WebChartControl: вывод диаграммы в SVG еще не сделан.");
		}
	}
}

namespace DevExpress.XtraCharts
{
	#region Серии

	/// <summary>Серия: точки из DataSource (аргумент — поле ArgumentDataMember, значения — поля ValueDataMembers).</summary>
	public class Series
	{
		public Series(string name, ViewType viewType)
		{
			Name = name;
			View = new LineSeriesView();
		}

		public string Name { get; set; }

		public bool Visible { get; set; } = true;

		public object DataSource { get; set; }

		public string ArgumentDataMember { get; set; } = "";

		public List<string> ValueDataMembers { get; } = new List<string>();

		public ScaleType ArgumentScaleType { get; set; } = ScaleType.Numerical;

		public ScaleType ValueScaleType { get; set; } = ScaleType.Numerical;

		public SeriesLabelBase Label { get; } = new SeriesLabelBase();

		public SeriesViewBase View { get; set; }
	}

	public class SeriesCollection : Collection<Series>
	{
		internal SeriesCollection() { }
	}

	/// <summary>Подписи точек серии.</summary>
	public class SeriesLabelBase
	{
		internal SeriesLabelBase() { }

		public bool Visible { get; set; } = true;
	}

	/// <summary>Вид серии.</summary>
	public abstract class SeriesViewBase
	{
	}

	/// <summary>Линия на диаграмме XY: область, оси, толщина линии, маркеры.</summary>
	public class LineSeriesView : SeriesViewBase
	{
		private AxisXBase axisX = new AxisXBase("Primary AxisX");
		private AxisYBase axisY = new AxisYBase("Primary AxisY");

		public LineStyle LineStyle { get; } = new LineStyle();

		public Marker LineMarkerOptions { get; } = new Marker();

		/// <summary>Область диаграммы; null — основная.</summary>
		public XYDiagramPane Pane { get; set; }

		/// <summary>Ось X; по умолчанию основная ось.</summary>
		public AxisXBase AxisX
		{
			get { return axisX; }
			set { axisX = value; }
		}

		/// <summary>Ось Y; по умолчанию основная ось.</summary>
		public AxisYBase AxisY
		{
			get { return axisY; }
			set { axisY = value; }
		}
	}

	public class LineStyle
	{
		internal LineStyle() { }

		public int Thickness { get; set; } = 1;
	}

	/// <summary>Маркеры точек.</summary>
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

	public abstract class Diagram
	{
	}

	/// <summary>Двумерная диаграмма XY: дополнительные области и оси.</summary>
	public class XYDiagram2D : Diagram
	{
		internal XYDiagram2D() { }

		public XYDiagramPaneCollection Panes { get; } = new XYDiagramPaneCollection();

		public SecondaryAxisXCollection SecondaryAxesX { get; } = new SecondaryAxisXCollection();

		public SecondaryAxisYCollection SecondaryAxesY { get; } = new SecondaryAxisYCollection();
	}

	public class XYDiagram : XYDiagram2D
	{
		internal XYDiagram() { }
	}

	/// <summary>Дополнительная область диаграммы.</summary>
	public class XYDiagramPane
	{
		public XYDiagramPane(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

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

	/// <summary>Ось X (аргументов).</summary>
	public class AxisXBase : AxisBase
	{
		internal AxisXBase(string name) : base(name) { }

		/// <summary>Единица измерения дат на оси.</summary>
		public DateTimeMeasurementUnit DateTimeMeasureUnit { get; set; } = DateTimeMeasurementUnit.Day;

		/// <summary>Шаг линий сетки для дат.</summary>
		public DateTimeMeasurementUnit DateTimeGridAlignment { get; set; } = DateTimeMeasurementUnit.Day;
	}

	/// <summary>Ось Y (значений).</summary>
	public class AxisYBase : AxisBase
	{
		internal AxisYBase(string name) : base(name) { }
	}

	public class SecondaryAxisX : AxisXBase
	{
		public SecondaryAxisX(string name) : base(name) { }
	}

	public class SecondaryAxisY : AxisYBase
	{
		public SecondaryAxisY(string name) : base(name) { }
	}

	public class SecondaryAxisXCollection : Collection<SecondaryAxisX>
	{
		internal SecondaryAxisXCollection() { }

		/// <summary>Ось с заданным именем; null, если такой нет.</summary>
		public SecondaryAxisX GetAxisByName(string name)
		{
			return this.FirstOrDefault(axis => axis.Name == name);
		}
	}

	public class SecondaryAxisYCollection : Collection<SecondaryAxisY>
	{
		internal SecondaryAxisYCollection() { }

		/// <summary>Ось с заданным именем; null, если такой нет.</summary>
		public SecondaryAxisY GetAxisByName(string name)
		{
			return this.FirstOrDefault(axis => axis.Name == name);
		}
	}

	public class GridLines
	{
		internal GridLines() { }

		public bool Visible { get; set; } = true;
	}

	/// <summary>Деления оси.</summary>
	public class Tickmarks
	{
		internal Tickmarks() { }

		/// <summary>Деления пересекают ось.</summary>
		public bool CrossAxis { get; set; }

		public int Length { get; set; } = 5;

		public bool MinorVisible { get; set; } = true;
	}

	public class AxisTitle
	{
		internal AxisTitle() { }

		public bool Visible { get; set; }

		public string Text { get; set; } = "";
	}

	/// <summary>Диапазон оси: автоматический или заданный границами.</summary>
	public class AxisRange
	{
		internal AxisRange() { }

		public bool Auto { get; set; } = true;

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

	#endregion

	#region Заголовки, события

	public class ChartTitle
	{
		public string Text { get; set; } = "";

		public Font Font { get; set; }

		public bool WordWrap { get; set; }
	}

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
}
