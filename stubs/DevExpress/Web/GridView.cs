// Заменитель DevExpress.Web: таблица ASPxGridView (колонки, настройки, события и их данные) и экспорт таблицы.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Utils;

namespace DevExpress.Web
{
	/// <summary>
	/// Таблица данных: колонки, источник данных, настройки, выбранные и раскрытые строки, события строк и ячеек.
	/// Вывод таблицы в HTML еще не сделан.
	/// </summary>
	public class ASPxGridView : ASPxWebControl
	{
		private static readonly object EventHtmlRowCreated = new object();
		private static readonly object EventHtmlRowPrepared = new object();
		private static readonly object EventHtmlDataCellPrepared = new object();
		private static readonly object EventCustomColumnDisplayText = new object();
		private static readonly object EventCustomUnboundColumnData = new object();
		private static readonly object EventCustomColumnSort = new object();
		private static readonly object EventHeaderFilterFillItems = new object();
		private static readonly object EventDetailRowGetButtonVisibility = new object();
		private static readonly object EventDetailRowExpandedChanged = new object();
		private static readonly object EventCustomCallback = new object();

		private readonly List<KeyValuePair<GridViewColumn, ColumnSortOrder>> sortedColumns = new List<KeyValuePair<GridViewColumn, ColumnSortOrder>>();

		public ASPxGridView()
		{
			Selection = new ASPxGridViewSelection(this);
			DetailRows = new ASPxGridViewDetailRows(this);
		}

		public object DataSource { get; set; }

		/// <summary>Поле источника данных с ключом строки.</summary>
		public string KeyFieldName
		{
			get { return (string)ViewState["KeyFieldName"] ?? ""; }
			set { ViewState["KeyFieldName"] = value; }
		}

		public bool AutoGenerateColumns
		{
			get { return (bool?)ViewState["AutoGenerateColumns"] ?? true; }
			set { ViewState["AutoGenerateColumns"] = value; }
		}

		public bool EnableRowsCache
		{
			get { return (bool?)ViewState["EnableRowsCache"] ?? true; }
			set { ViewState["EnableRowsCache"] = value; }
		}

		/// <summary>Номер текущей страницы таблицы.</summary>
		public int PageIndex
		{
			get { return (int?)ViewState["PageIndex"] ?? 0; }
			set { ViewState["PageIndex"] = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

		public ASPxGridViewSettings Settings { get; } = new ASPxGridViewSettings();

		public ASPxGridViewPagerSettings SettingsPager { get; } = new ASPxGridViewPagerSettings();

		public ASPxGridViewDetailSettings SettingsDetail { get; } = new ASPxGridViewDetailSettings();

		public ASPxGridViewBehaviorSettings SettingsBehavior { get; } = new ASPxGridViewBehaviorSettings();

		public GridViewStyles Styles { get; } = new GridViewStyles();

		public GridViewTemplates Templates { get; } = new GridViewTemplates();

		public ASPxGridViewSelection Selection { get; }

		public ASPxGridViewDetailRows DetailRows { get; }

		/// <summary>Число строк данных на всех страницах.</summary>
		public int VisibleRowCount
		{
			get { return GetDataItems().Count; }
		}

		/// <summary>Добавляет колонку в порядок сортировки.</summary>
		public void SortBy(GridViewColumn column, ColumnSortOrder value)
		{
			sortedColumns.RemoveAll(sort => sort.Key == column);
			sortedColumns.Add(new KeyValuePair<GridViewColumn, ColumnSortOrder>(column, value));
		}

		/// <summary>Ключ строки главной таблицы, в строку детализации которой вложена эта таблица.</summary>
		public object GetMasterRowKeyValue()
		{
			for (var control = Parent; control != null; control = control.Parent)
			{
				var container = control as GridViewBaseTemplateContainer;
				if (container != null)
					return container.KeyValue;
			}
			return null;
		}

		public Control FindDetailRowTemplateControl(int visibleIndex, string id)
		{
			throw new NotImplementedException("ASPxGridView.FindDetailRowTemplateControl: строки детализации создаются при выводе таблицы, он еще не сделан.");
		}

		public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
		{
			throw new NotImplementedException("ASPxGridView.FindRowCellTemplateControl: шаблоны ячеек создаются при выводе таблицы, он еще не сделан.");
		}

		public object GetRowValues(int visibleIndex, params string[] fieldNames)
		{
			throw new NotImplementedException("ASPxGridView.GetRowValues: порядок строк задают сортировка и вывод таблицы, они еще не сделаны.");
		}

		public object GetRow(int visibleIndex)
		{
			throw new NotImplementedException("ASPxGridView.GetRow: порядок строк задают сортировка и вывод таблицы, они еще не сделаны.");
		}

		/// <summary>Записи источника данных по порядку.</summary>
		internal IList GetDataItems()
		{
			var listSource = DataSource as IListSource;
			var data = listSource != null ? listSource.GetList() : DataSource as IEnumerable;
			if (data == null)
				return new object[0];
			return data as IList ?? data.Cast<object>().ToList();
		}

		internal int[] SelectedRows
		{
			get { return (int[])ViewState["SelectedRows"] ?? new int[0]; }
			set { ViewState["SelectedRows"] = value; }
		}

		internal int[] ExpandedRows
		{
			get { return (int[])ViewState["ExpandedRows"] ?? new int[0]; }
			set { ViewState["ExpandedRows"] = value; }
		}

		public event ASPxGridViewTableRowEventHandler HtmlRowCreated
		{
			add { Events.AddHandler(EventHtmlRowCreated, value); }
			remove { Events.RemoveHandler(EventHtmlRowCreated, value); }
		}

		public event ASPxGridViewTableRowEventHandler HtmlRowPrepared
		{
			add { Events.AddHandler(EventHtmlRowPrepared, value); }
			remove { Events.RemoveHandler(EventHtmlRowPrepared, value); }
		}

		public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared
		{
			add { Events.AddHandler(EventHtmlDataCellPrepared, value); }
			remove { Events.RemoveHandler(EventHtmlDataCellPrepared, value); }
		}

		public event ASPxGridViewColumnDisplayTextEventHandler CustomColumnDisplayText
		{
			add { Events.AddHandler(EventCustomColumnDisplayText, value); }
			remove { Events.RemoveHandler(EventCustomColumnDisplayText, value); }
		}

		public event ASPxGridViewColumnDataEventHandler CustomUnboundColumnData
		{
			add { Events.AddHandler(EventCustomUnboundColumnData, value); }
			remove { Events.RemoveHandler(EventCustomUnboundColumnData, value); }
		}

		public event CustomColumnSortEventHandler CustomColumnSort
		{
			add { Events.AddHandler(EventCustomColumnSort, value); }
			remove { Events.RemoveHandler(EventCustomColumnSort, value); }
		}

		public event ASPxGridViewHeaderFilterEventHandler HeaderFilterFillItems
		{
			add { Events.AddHandler(EventHeaderFilterFillItems, value); }
			remove { Events.RemoveHandler(EventHeaderFilterFillItems, value); }
		}

		public event ASPxGridViewDetailRowButtonEventHandler DetailRowGetButtonVisibility
		{
			add { Events.AddHandler(EventDetailRowGetButtonVisibility, value); }
			remove { Events.RemoveHandler(EventDetailRowGetButtonVisibility, value); }
		}

		public event ASPxGridViewDetailRowEventHandler DetailRowExpandedChanged
		{
			add { Events.AddHandler(EventDetailRowExpandedChanged, value); }
			remove { Events.RemoveHandler(EventDetailRowExpandedChanged, value); }
		}

		public event ASPxGridViewCustomCallbackEventHandler CustomCallback
		{
			add { Events.AddHandler(EventCustomCallback, value); }
			remove { Events.RemoveHandler(EventCustomCallback, value); }
		}

		protected virtual void OnHtmlRowCreated(ASPxGridViewTableRowEventArgs e)
		{
			((ASPxGridViewTableRowEventHandler)Events[EventHtmlRowCreated])?.Invoke(this, e);
		}

		protected virtual void OnHtmlRowPrepared(ASPxGridViewTableRowEventArgs e)
		{
			((ASPxGridViewTableRowEventHandler)Events[EventHtmlRowPrepared])?.Invoke(this, e);
		}

		protected virtual void OnHtmlDataCellPrepared(ASPxGridViewTableDataCellEventArgs e)
		{
			((ASPxGridViewTableDataCellEventHandler)Events[EventHtmlDataCellPrepared])?.Invoke(this, e);
		}

		protected virtual void OnCustomColumnDisplayText(ASPxGridViewColumnDisplayTextEventArgs e)
		{
			((ASPxGridViewColumnDisplayTextEventHandler)Events[EventCustomColumnDisplayText])?.Invoke(this, e);
		}

		protected virtual void OnCustomUnboundColumnData(ASPxGridViewColumnDataEventArgs e)
		{
			((ASPxGridViewColumnDataEventHandler)Events[EventCustomUnboundColumnData])?.Invoke(this, e);
		}

		protected virtual void OnCustomColumnSort(CustomColumnSortEventArgs e)
		{
			((CustomColumnSortEventHandler)Events[EventCustomColumnSort])?.Invoke(this, e);
		}

		protected virtual void OnHeaderFilterFillItems(ASPxGridViewHeaderFilterEventArgs e)
		{
			((ASPxGridViewHeaderFilterEventHandler)Events[EventHeaderFilterFillItems])?.Invoke(this, e);
		}

		protected virtual void OnDetailRowGetButtonVisibility(ASPxGridViewDetailRowButtonEventArgs e)
		{
			((ASPxGridViewDetailRowButtonEventHandler)Events[EventDetailRowGetButtonVisibility])?.Invoke(this, e);
		}

		protected virtual void OnDetailRowExpandedChanged(ASPxGridViewDetailRowEventArgs e)
		{
			((ASPxGridViewDetailRowEventHandler)Events[EventDetailRowExpandedChanged])?.Invoke(this, e);
		}

		protected virtual void OnCustomCallback(ASPxGridViewCustomCallbackEventArgs e)
		{
			((ASPxGridViewCustomCallbackEventHandler)Events[EventCustomCallback])?.Invoke(this, e);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			throw new NotImplementedException("ASPxGridView: вывод таблицы в HTML еще не сделан.");
		}
	}

	public class ASPxGridViewSettings
	{
		internal ASPxGridViewSettings() { }

		public bool ShowColumnHeaders { get; set; } = true;
	}

	public class ASPxGridViewPagerSettings
	{
		internal ASPxGridViewPagerSettings() { }

		public GridViewPagerMode Mode { get; set; } = GridViewPagerMode.ShowPager;
	}

	public class ASPxGridViewDetailSettings
	{
		internal ASPxGridViewDetailSettings() { }

		public bool ShowDetailRow { get; set; }
	}

	public class ASPxGridViewBehaviorSettings
	{
		internal ASPxGridViewBehaviorSettings() { }

		public ColumnResizeMode ColumnResizeMode { get; set; } = ColumnResizeMode.Disabled;
	}

	public class GridViewStyles
	{
		internal GridViewStyles() { }

		public GridViewCellStyle DetailCell { get; } = new GridViewCellStyle();
	}

	/// <summary>Стиль ячейки таблицы.</summary>
	public class GridViewCellStyle
	{
		internal GridViewCellStyle() { }

		public DefaultBoolean Wrap { get; set; } = DefaultBoolean.Default;

		public Paddings Paddings { get; } = new Paddings();
	}

	public class GridViewTemplates
	{
		internal GridViewTemplates() { }

		/// <summary>Шаблон строки детализации.</summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewBaseTemplateContainer))]
		public ITemplate DetailRow { get; set; }
	}

	/// <summary>Выбранные строки (по видимому индексу).</summary>
	public class ASPxGridViewSelection
	{
		private readonly ASPxGridView grid;

		internal ASPxGridViewSelection(ASPxGridView grid)
		{
			this.grid = grid;
		}

		public void SelectRow(int visibleIndex)
		{
			if (!grid.SelectedRows.Contains(visibleIndex))
				grid.SelectedRows = grid.SelectedRows.Concat(new[] { visibleIndex }).ToArray();
		}
	}

	/// <summary>Раскрытые строки детализации (по видимому индексу).</summary>
	public class ASPxGridViewDetailRows
	{
		private readonly ASPxGridView grid;

		internal ASPxGridViewDetailRows(ASPxGridView grid)
		{
			this.grid = grid;
		}

		public void CollapseAllRows()
		{
			grid.ExpandedRows = new int[0];
		}
	}

	/// <summary>Контейнер шаблона строки таблицы.</summary>
	public class GridViewBaseTemplateContainer : Control, INamingContainer
	{
		internal GridViewBaseTemplateContainer(ASPxGridView grid, int visibleIndex, object keyValue)
		{
			Grid = grid;
			VisibleIndex = visibleIndex;
			KeyValue = keyValue;
		}

		public ASPxGridView Grid { get; }

		internal int VisibleIndex { get; }

		internal object KeyValue { get; }
	}

	#region Колонки

	/// <summary>Колонка таблицы.</summary>
	public abstract class GridViewColumn
	{
		public string Caption { get; set; } = "";

		public string Name { get; set; } = "";

		public Unit Width { get; set; }

		/// <summary>Место колонки среди видимых; -1 — по порядку в коллекции.</summary>
		public int VisibleIndex { get; set; } = -1;

		public bool Visible { get; set; } = true;
	}

	/// <summary>Колонка с данными поля FieldName.</summary>
	public class GridViewDataColumn : GridViewColumn
	{
		public string FieldName { get; set; } = "";

		/// <summary>Тип несвязанной колонки (ее значения дает событие CustomUnboundColumnData).</summary>
		public UnboundColumnType UnboundType { get; set; } = UnboundColumnType.Bound;

		public GridViewCellStyle CellStyle { get; } = new GridViewCellStyle();
	}

	/// <summary>Текстовая колонка с данными.</summary>
	public class GridViewDataTextColumn : GridViewDataColumn
	{
		public TextBoxProperties PropertiesTextEdit { get; } = new TextBoxProperties();
	}

	/// <summary>Настройки показа значений текстовой колонки.</summary>
	public class TextBoxProperties
	{
		internal TextBoxProperties() { }

		/// <summary>Строка формата значения ("N" и т.п.).</summary>
		public string DisplayFormatString { get; set; } = "";
	}

	/// <summary>Колонка-полоса, объединяющая вложенные колонки под общим заголовком.</summary>
	public class GridViewBandColumn : GridViewColumn
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
	}

	public class GridViewColumnCollection : Collection<GridViewColumn>
	{
		internal GridViewColumnCollection() { }

		/// <summary>Колонка этого уровня по имени, полю или заголовку; null, если такой нет.</summary>
		public GridViewColumn this[string columnName]
		{
			get
			{
				return this.FirstOrDefault(column => column.Name == columnName)
					?? this.OfType<GridViewDataColumn>().FirstOrDefault(column => column.FieldName == columnName)
					?? this.FirstOrDefault(column => column.Caption == columnName);
			}
		}
	}

	#endregion

	#region Перечисления

	public enum GridViewRowType
	{
		Data
	}

	public enum GridViewPagerMode
	{
		ShowPager,
		ShowAllRecords
	}

	public enum ColumnResizeMode
	{
		Disabled,
		Control
	}

	public enum GridViewDetailRowButtonState
	{
		Visible,
		Hidden
	}

	#endregion

	#region События и их данные

	public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);

	public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);

	public delegate void ASPxGridViewColumnDisplayTextEventHandler(object sender, ASPxGridViewColumnDisplayTextEventArgs e);

	public delegate void ASPxGridViewColumnDataEventHandler(object sender, ASPxGridViewColumnDataEventArgs e);

	public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

	public delegate void ASPxGridViewHeaderFilterEventHandler(object sender, ASPxGridViewHeaderFilterEventArgs e);

	public delegate void ASPxGridViewDetailRowButtonEventHandler(object sender, ASPxGridViewDetailRowButtonEventArgs e);

	public delegate void ASPxGridViewDetailRowEventHandler(object sender, ASPxGridViewDetailRowEventArgs e);

	public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);

	/// <summary>Данные событий строки таблицы.</summary>
	public class ASPxGridViewTableRowEventArgs : EventArgs
	{
		private readonly object dataItem;

		internal ASPxGridViewTableRowEventArgs(TableRow row, GridViewRowType rowType, int visibleIndex, object keyValue, object dataItem)
		{
			Row = row;
			RowType = rowType;
			VisibleIndex = visibleIndex;
			KeyValue = keyValue;
			this.dataItem = dataItem;
		}

		public TableRow Row { get; }

		public GridViewRowType RowType { get; }

		public int VisibleIndex { get; }

		public object KeyValue { get; }

		/// <summary>Значение поля записи строки.</summary>
		public object GetValue(string fieldName)
		{
			return dataItem == null ? null : DataBinder.Eval(dataItem, fieldName);
		}
	}

	/// <summary>Данные события ячейки таблицы.</summary>
	public class ASPxGridViewTableDataCellEventArgs : EventArgs
	{
		private readonly object dataItem;

		internal ASPxGridViewTableDataCellEventArgs(TableCell cell, GridViewDataColumn dataColumn, object dataItem)
		{
			Cell = cell;
			DataColumn = dataColumn;
			this.dataItem = dataItem;
		}

		public TableCell Cell { get; }

		public GridViewDataColumn DataColumn { get; }

		/// <summary>Значение поля записи строки.</summary>
		public object GetValue(string fieldName)
		{
			return dataItem == null ? null : DataBinder.Eval(dataItem, fieldName);
		}
	}

	/// <summary>Данные события CustomColumnDisplayText: текст значения ячейки.</summary>
	public class ASPxGridViewColumnDisplayTextEventArgs : EventArgs
	{
		internal ASPxGridViewColumnDisplayTextEventArgs(GridViewDataColumn column, int visibleRowIndex, object value, string displayText)
		{
			Column = column;
			VisibleRowIndex = visibleRowIndex;
			Value = value;
			DisplayText = displayText;
		}

		public GridViewDataColumn Column { get; }

		public int VisibleRowIndex { get; }

		public object Value { get; }

		public string DisplayText { get; set; }
	}

	/// <summary>Данные события CustomUnboundColumnData: значение несвязанной колонки.</summary>
	public class ASPxGridViewColumnDataEventArgs : EventArgs
	{
		internal ASPxGridViewColumnDataEventArgs(GridViewDataColumn column, int listSourceRowIndex, object value, bool isGetData)
		{
			Column = column;
			ListSourceRowIndex = listSourceRowIndex;
			Value = value;
			IsGetData = isGetData;
		}

		public GridViewDataColumn Column { get; }

		/// <summary>Индекс записи в источнике данных.</summary>
		public int ListSourceRowIndex { get; }

		/// <summary>true — значение запрашивается (false — передается для сохранения).</summary>
		public bool IsGetData { get; }

		public object Value { get; set; }
	}

	/// <summary>Данные события CustomColumnSort: сравнение двух значений.</summary>
	public class CustomColumnSortEventArgs : EventArgs
	{
		internal CustomColumnSortEventArgs(object value1, object value2)
		{
			Value1 = value1;
			Value2 = value2;
		}

		public object Value1 { get; }

		public object Value2 { get; }

		/// <summary>Результат сравнения (меньше нуля, ноль, больше нуля).</summary>
		public int Result { get; set; }

		/// <summary>true — сравнение сделано обработчиком.</summary>
		public bool Handled { get; set; }
	}

	/// <summary>Данные события HeaderFilterFillItems: значения фильтра в заголовке колонки.</summary>
	public class ASPxGridViewHeaderFilterEventArgs : EventArgs
	{
		internal ASPxGridViewHeaderFilterEventArgs(GridViewDataColumn column, List<FilterValue> values)
		{
			Column = column;
			Values = values;
		}

		public GridViewDataColumn Column { get; }

		public List<FilterValue> Values { get; }
	}

	/// <summary>Значение фильтра в заголовке колонки.</summary>
	public class FilterValue
	{
		internal FilterValue(string displayText, string value, bool isFilterByValue)
		{
			DisplayText = displayText;
			Value = value;
			IsFilterByValue = isFilterByValue;
		}

		public string DisplayText { get; set; }

		public string Value { get; }

		/// <summary>true — фильтр по значению поля (а не особый пункт вроде «все»).</summary>
		public bool IsFilterByValue { get; }

		/// <summary>true — пункт для пустых значений.</summary>
		public bool IsEmpty
		{
			get { return IsFilterByValue && string.IsNullOrEmpty(Value); }
		}
	}

	/// <summary>Данные события DetailRowGetButtonVisibility: показ кнопки раскрытия детализации.</summary>
	public class ASPxGridViewDetailRowButtonEventArgs : EventArgs
	{
		internal ASPxGridViewDetailRowButtonEventArgs(int visibleIndex)
		{
			VisibleIndex = visibleIndex;
		}

		public int VisibleIndex { get; }

		public GridViewDetailRowButtonState ButtonState { get; set; }
	}

	/// <summary>Данные события DetailRowExpandedChanged.</summary>
	public class ASPxGridViewDetailRowEventArgs : EventArgs
	{
		internal ASPxGridViewDetailRowEventArgs(int visibleIndex, bool expanded)
		{
			VisibleIndex = visibleIndex;
			Expanded = expanded;
		}

		public int VisibleIndex { get; }

		public bool Expanded { get; }
	}

	/// <summary>Данные события CustomCallback.</summary>
	public class ASPxGridViewCustomCallbackEventArgs : EventArgs
	{
		internal ASPxGridViewCustomCallbackEventArgs() { }
	}

	#endregion
}
