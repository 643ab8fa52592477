// Заменитель DevExpress.Web: таблица ASPxGridView (колонки, полосы, шаблоны, строки детализации, сортировка, страницы,
// фильтр в заголовке, выбор строк, обратные вызовы как обратные отправки, события строк и ячеек) и экспорт таблицы.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;

namespace DevExpress.XtraGrid
{
	/// <summary>Как сравниваются значения колонки при сортировке (Custom — событием CustomColumnSort).</summary>
	public enum ColumnSortMode
	{
		Default,
		Value,
		DisplayText,
		Custom
	}
}

namespace DevExpress.Web
{
	/// <summary>
	/// Таблица данных: table с заголовками колонок (полоса — общая ячейка над своими колонками), строкой на запись
	/// источника данных, шаблонами ячеек и строками детализации; страницы, сортировка щелчком по заголовку, фильтр
	/// списком в заголовке. Записи (значения нужных полей) и состояние (колонки, сортировка, страница, раскрытые,
	/// выбранные и текущая строки, фильтры, состояние вложенных таблиц) хранятся в ControlState.
	/// Действия пользователя — обратные отправки корневой таблице (__doPostBack(корень, "путь|действие|параметр"));
	/// они выполняются после LoadComplete страницы, как обратные вызовы DevExpress, когда страница заново связала данные.
	/// </summary>
	public class ASPxGridView : ASPxWebControl, IPostBackEventHandler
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

		/// <summary>Ширина колонки кнопок раскрытия (и отступа строки детализации).</summary>
		private const string ButtonColumnWidth = "23px";

		private List<GridRow> rows;
		private bool rowsLive;
		private string[] cachedFields;
		private List<GridRow> visibleRows;
		private List<RowView> pageRows;
		private readonly HashSet<string> requestedFields = new HashSet<string>();
		private int pageIndex;
		private List<string> expandedRows = new List<string>();
		private List<string> selectedRows = new List<string>();
		private string focusedRow;
		private Dictionary<int, string> filters = new Dictionary<int, string>();
		private Hashtable nestedStates = new Hashtable();
		private string pendingAction;
		private bool building;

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

		/// <summary>Создавать колонки по полям источника, если колонок нет.</summary>
		public bool AutoGenerateColumns
		{
			get { return (bool?)ViewState["AutoGenerateColumns"] ?? true; }
			set { ViewState["AutoGenerateColumns"] = value; }
		}

		/// <summary>Хранить записи в состоянии таблицы, чтобы выводить их без повторного связывания данных.</summary>
		public bool EnableRowsCache
		{
			get { return (bool?)ViewState["EnableRowsCache"] ?? true; }
			set { ViewState["EnableRowsCache"] = value; }
		}

		/// <summary>Номер текущей страницы таблицы.</summary>
		public int PageIndex
		{
			get { return pageIndex; }
			set
			{
				// A negative value is clamped to 0, so -1 shows the first page; in DevExpress,
				// setting PageIndex to -1 shows all rows on a single page.
				pageIndex = Math.Max(0, value);
				Invalidate(false);
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ASPxGridViewSettings Settings { get; } = new ASPxGridViewSettings();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ASPxGridViewPagerSettings SettingsPager { get; } = new ASPxGridViewPagerSettings();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ASPxGridViewDetailSettings SettingsDetail { get; } = new ASPxGridViewDetailSettings();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ASPxGridViewBehaviorSettings SettingsBehavior { get; } = new ASPxGridViewBehaviorSettings();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewStyles Styles { get; } = new GridViewStyles();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewTemplates Templates { get; } = new GridViewTemplates();

		/// <summary>Обработчики событий на клиенте (тексты функций function(s, e) { ... }).</summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewClientSideEvents ClientSideEvents { get; } = new GridViewClientSideEvents();

		public ASPxGridViewSelection Selection { get; }

		public ASPxGridViewDetailRows DetailRows { get; }

		/// <summary>Число строк данных (после фильтра) на всех страницах.</summary>
		public int VisibleRowCount
		{
			get { return VisibleRows.Count; }
		}

		/// <summary>Число страниц.</summary>
		private int PageCount
		{
			get { return PageSize == int.MaxValue || VisibleRows.Count == 0 ? 1 : (VisibleRows.Count + PageSize - 1) / PageSize; }
		}

		/// <summary>Добавляет колонку в порядок сортировки (или меняет ее направление).</summary>
		public void SortBy(GridViewColumn column, ColumnSortOrder value)
		{
			var dataColumn = column as GridViewDataColumn;
			if (dataColumn == null)
				return;
			if (dataColumn.SortIndex < 0)
				dataColumn.SortIndex = AllDataColumns().Select(c => c.SortIndex).DefaultIfEmpty(-1).Max() + 1;
			dataColumn.SortOrder = value;
			Invalidate(true);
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

		/// <summary>Элемент шаблона строки детализации строки visibleIndex (null, если строка не раскрыта или не на странице).</summary>
		public Control FindDetailRowTemplateControl(int visibleIndex, string id)
		{
			var view = FindRowView(visibleIndex);
			return view == null || view.DetailContainer == null ? null : view.DetailContainer.FindControl(id);
		}

		/// <summary>Элемент шаблона ячейки строки visibleIndex в колонке column (null — в любой колонке).</summary>
		public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
		{
			var view = FindRowView(visibleIndex);
			if (view == null)
				return null;
			foreach (var cell in view.Cells)
			{
				if (cell.Container == null || (column != null && cell.Column != column))
					continue;
				var control = cell.Container.FindControl(id);
				if (control != null)
					return control;
			}
			return null;
		}

		/// <summary>Значение поля (одно поле) или массив значений полей строки visibleIndex.</summary>
		public object GetRowValues(int visibleIndex, params string[] fieldNames)
		{
			var row = RowAt(visibleIndex);
			if (row == null)
				return null;
			if (fieldNames.Length == 1)
				return Value(row, fieldNames[0], true);
			return fieldNames.Select(field => Value(row, field, true)).ToArray();
		}

		/// <summary>Запись строки visibleIndex (из кэша строк — объект с полями, доступными через DataBinder.Eval).</summary>
		public object GetRow(int visibleIndex)
		{
			var row = RowAt(visibleIndex);
			return row == null ? null : row.Item;
		}

		/// <summary>Значения полей выбранных строк (по строке — значение или массив значений).</summary>
		public List<object> GetSelectedFieldValues(params string[] fieldNames)
		{
			return VisibleRows.Where(row => selectedRows.Contains(row.Id))
				.Select(row => fieldNames.Length == 1 ? Value(row, fieldNames[0], true) : fieldNames.Select(field => Value(row, field, true)).ToArray())
				.ToList();
		}

		/// <summary>Читает записи источника данных; строки таблицы строятся заново при выводе.</summary>
		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			if (DataSource == null && rows != null && !rowsLive)
				return;
			var data = GetDataItems();
			if (AutoGenerateColumns && Columns.Count == 0 && data.Count > 0)
				foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(data[0]))
					if (IsSimple(property.PropertyType))
						Columns.Add(new GridViewDataTextColumn { FieldName = property.Name, Caption = property.Name });
			rows = new List<GridRow>(data.Count);
			for (int i = 0; i < data.Count; i++)
				rows.Add(new GridRow { ListIndex = i, Item = data[i] });
			rowsLive = true;
			cachedFields = null;
			rows.ForEach(SetKey);
			Invalidate(true);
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

		/// <summary>Видимые колонки данных в порядке вывода (для экспорта).</summary>
		internal List<GridViewDataColumn> GetVisibleDataColumns()
		{
			var list = new List<GridViewDataColumn>();
			CollectLeaves(Columns, list);
			return list;
		}

		/// <summary>Текст ячейки строки visibleIndex в колонке column, как в таблице (для экспорта).</summary>
		internal string GetCellDisplayText(int visibleIndex, GridViewDataColumn column)
		{
			var row = RowAt(visibleIndex);
			return row == null ? "" : DisplayText(column, Value(row, column.FieldName, false), visibleIndex);
		}

		#region Записи, порядок строк, значения полей

		/// <summary>Запись таблицы: элемент источника данных или запись из кэша строк.</summary>
		internal sealed class GridRow
		{
			public int ListIndex;
			public object Item;
			public object Key;
			public string Id;
			public Dictionary<string, object> Unbound;
		}

		/// <summary>Построенная строка страницы: строка таблицы, ячейки с шаблонами, строка детализации.</summary>
		private sealed class RowView
		{
			public GridRow Row;
			public int VisibleIndex;
			public TableRow DataRow;
			public bool ShowButton;
			public readonly List<CellView> Cells = new List<CellView>();
			public TableRow DetailRow;
			public TableCell DetailCell;
			public GridViewDetailRowTemplateContainer DetailContainer;
		}

		private sealed class CellView
		{
			public GridViewDataColumn Column;
			public TableCell Cell;
			public GridViewDataItemTemplateContainer Container;
		}

		private int PageSize
		{
			get { return SettingsPager.Mode == GridViewPagerMode.ShowAllRecords ? int.MaxValue : Math.Max(1, SettingsPager.PageSize); }
		}

		/// <summary>Записи после фильтра в порядке сортировки; индекс в списке — видимый индекс строки.</summary>
		private List<GridRow> VisibleRows
		{
			get
			{
				if (visibleRows != null)
					return visibleRows;
				var all = AllDataColumns();
				IEnumerable<GridRow> list = rows ?? new List<GridRow>();
				foreach (var filter in filters.Where(f => f.Key < all.Count))
				{
					var fieldName = all[filter.Key].FieldName;
					list = list.Where(row => InvariantString(Value(row, fieldName, false)) == filter.Value);
				}
				var result = list.ToList();
				var sorted = all.Where(column => column.SortIndex >= 0).OrderBy(column => column.SortIndex).ToList();
				if (sorted.Count > 0)
					result.Sort((a, b) => CompareRows(a, b, sorted));
				return visibleRows = result;
			}
		}

		private GridRow RowAt(int visibleIndex)
		{
			return visibleIndex >= 0 && visibleIndex < VisibleRows.Count ? VisibleRows[visibleIndex] : null;
		}

		private int CompareRows(GridRow a, GridRow b, List<GridViewDataColumn> sorted)
		{
			foreach (var column in sorted)
			{
				var value1 = Value(a, column.FieldName, false);
				var value2 = Value(b, column.FieldName, false);
				int result;
				if (column.Settings.SortMode == ColumnSortMode.Custom)
				{
					var e = new CustomColumnSortEventArgs(column, value1, value2);
					OnCustomColumnSort(e);
					result = e.Handled ? e.Result : CompareValues(value1, value2);
				}
				else if (column.Settings.SortMode == ColumnSortMode.DisplayText)
					result = string.Compare(FormatValue(column, value1), FormatValue(column, value2), StringComparison.CurrentCulture);
				else
					result = CompareValues(value1, value2);
				if (result != 0)
					return column.SortDescending ? -result : result;
			}
			return a.ListIndex.CompareTo(b.ListIndex);
		}

		private static int CompareValues(object x, object y)
		{
			bool xNull = x == null || x is DBNull, yNull = y == null || y is DBNull;
			if (xNull || yNull)
				return xNull == yNull ? 0 : xNull ? -1 : 1;
			if (x is string && y is string)
				return string.Compare((string)x, (string)y, StringComparison.CurrentCulture);
			if (x.GetType() == y.GetType() && x is IComparable)
				return ((IComparable)x).CompareTo(y);
			if (IsNumber(x) && IsNumber(y))
				return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
			return string.Compare(InvariantString(x), InvariantString(y), StringComparison.CurrentCulture);
		}

		private static bool IsNumber(object value)
		{
			return value is IConvertible && !(value is string) && !(value is bool) && !(value is DateTime) && !(value is char) && !(value is Enum);
		}

		/// <summary>Значение поля записи: несвязанная колонка — из события CustomUnboundColumnData, иначе по пути с точками.</summary>
		internal object Value(GridRow row, string field, bool requested)
		{
			if (row == null || string.IsNullOrEmpty(field))
				return null;
			if (requested)
				requestedFields.Add(field);
			var cached = row.Item as CachedItem;
			if (cached != null)
				return cached.GetValue(field);
			var unbound = AllDataColumns().FirstOrDefault(column => column.UnboundType != UnboundColumnType.Bound && column.FieldName == field);
			if (unbound == null)
				return Eval(row.Item, field);
			if (row.Unbound == null)
				row.Unbound = new Dictionary<string, object>();
			object value;
			if (!row.Unbound.TryGetValue(field, out value))
			{
				var e = new ASPxGridViewColumnDataEventArgs(unbound, row.ListIndex, null, true);
				OnCustomUnboundColumnData(e);
				row.Unbound[field] = value = e.Value;
			}
			return value;
		}

		/// <summary>Значение свойства по пути "A.B.C" (DataRowView — по имени колонки); null, если пути нет.</summary>
		private static object Eval(object item, string field)
		{
			for (int start = 0; item != null && !(item is DBNull);)
			{
				var properties = TypeDescriptor.GetProperties(item);
				var property = properties.Find(field.Substring(start), false);
				if (property != null)
					return property.GetValue(item);
				int dot = field.IndexOf('.', start);
				property = dot < 0 ? null : properties.Find(field.Substring(start, dot - start), false);
				if (property == null)
					return null;
				item = property.GetValue(item);
				start = dot + 1;
			}
			return null;
		}

		private void SetKey(GridRow row)
		{
			var key = KeyFieldName.Length > 0 ? Value(row, KeyFieldName, false) : null;
			row.Key = key is DBNull ? null : key;
			row.Id = row.Key != null ? InvariantString(row.Key) : "#" + row.ListIndex.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>Строка значения, не зависящая от языка (ключи строк, значения фильтра).</summary>
		internal static string InvariantString(object value)
		{
			if (value == null || value is DBNull)
				return "";
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture); // без часового пояса: ключ не зависит от DateTime.Kind
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal)
				|| type == typeof(TimeSpan) || type == typeof(Guid);
		}

		/// <summary>Все колонки данных в порядке дерева колонок (номер в списке — номер колонки в обратных отправках).</summary>
		internal List<GridViewDataColumn> AllDataColumns()
		{
			var list = new List<GridViewDataColumn>();
			FlattenColumns(Columns, list);
			return list;
		}

		private static void FlattenColumns(GridViewColumnCollection columns, List<GridViewDataColumn> list)
		{
			foreach (var column in columns)
			{
				if (column is GridViewBandColumn)
					FlattenColumns(((GridViewBandColumn)column).Columns, list);
				else if (column is GridViewDataColumn)
					list.Add((GridViewDataColumn)column);
			}
		}

		/// <summary>Видимые колонки уровня по порядку: по VisibleIndex (у полосы — наименьший у ее колонок), иначе по месту.</summary>
		private static IEnumerable<GridViewColumn> Ordered(GridViewColumnCollection columns)
		{
			return columns.Select((column, position) => new { column, position }).Where(x => x.column.Visible)
				.OrderBy(x => ExplicitIndex(x.column) ?? x.position).ThenBy(x => x.position).Select(x => x.column);
		}

		private static int? ExplicitIndex(GridViewColumn column)
		{
			if (column.VisibleIndex >= 0)
				return column.VisibleIndex;
			var band = column as GridViewBandColumn;
			return band == null ? null : band.Columns.Where(c => c.Visible).Select(ExplicitIndex).Min();
		}

		private static void CollectLeaves(GridViewColumnCollection columns, List<GridViewDataColumn> list)
		{
			foreach (var column in Ordered(columns))
			{
				if (column is GridViewBandColumn)
					CollectLeaves(((GridViewBandColumn)column).Columns, list);
				else if (column is GridViewDataColumn)
					list.Add((GridViewDataColumn)column);
			}
		}

		private static int LeafCount(GridViewBandColumn band)
		{
			var list = new List<GridViewDataColumn>();
			CollectLeaves(band.Columns, list);
			return list.Count;
		}

		/// <summary>Текст значения по строке формата колонки.</summary>
		private static string FormatValue(GridViewDataColumn column, object value)
		{
			if (value == null || value is DBNull)
				return "";
			var format = column.DisplayFormat;
			if (format.Length == 0)
				return Convert.ToString(value, CultureInfo.CurrentCulture);
			if (format.Contains("{"))
				return string.Format(CultureInfo.CurrentCulture, format, value);
			var formattable = value as IFormattable;
			return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : value.ToString();
		}

		/// <summary>Текст ячейки: значение по формату колонки, затем событие CustomColumnDisplayText.</summary>
		private string DisplayText(GridViewDataColumn column, object value, int visibleIndex)
		{
			var e = new ASPxGridViewColumnDisplayTextEventArgs(column, visibleIndex, value, FormatValue(column, value));
			OnCustomColumnDisplayText(e);
			return e.DisplayText ?? "";
		}

		private bool IsSortable(GridViewDataColumn column)
		{
			return IsTrue(column.Settings.AllowSort) || (SettingsBehavior.AllowSort && column.Settings.AllowSort != DefaultBoolean.False);
		}

		private bool HasHeaderFilter(GridViewDataColumn column)
		{
			return IsTrue(column.Settings.AllowHeaderFilter) || (Settings.ShowHeaderFilterButton && column.Settings.AllowHeaderFilter != DefaultBoolean.False);
		}

		/// <summary>Значение True перечисления DefaultBoolean (по имени: заменитель перечисления может его не иметь).</summary>
		private static bool IsTrue(DefaultBoolean value)
		{
			return value.ToString() == "True";
		}

		#endregion

		#region Построение строк страницы

		/// <summary>Строки нужно построить заново (после связывания, смены сортировки, страницы, раскрытых строк).</summary>
		private void Invalidate(bool rowsChanged)
		{
			if (building)
				return;
			if (rowsChanged)
				visibleRows = null;
			if (ChildControlsCreated)
			{
				CollectNestedStates(nestedStates);
				Controls.Clear();
				pageRows = null;
				ChildControlsCreated = false;
			}
		}

		private RowView FindRowView(int visibleIndex)
		{
			if (!building)
				EnsureChildControls();
			return pageRows == null ? null : pageRows.FirstOrDefault(view => view.VisibleIndex == visibleIndex);
		}

		/// <summary>
		/// Строит строки текущей страницы: ячейки с текстом, шаблоны ячеек и раскрытых строк детализации (в контейнерах —
		/// дочерних элементах таблицы), затем вызывает HtmlRowCreated, HtmlDataCellPrepared и HtmlRowPrepared.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();
			pageRows = new List<RowView>();
			if (rows == null)
				return;
			building = true;
			try
			{
				var leaves = GetVisibleDataColumns();
				var all = VisibleRows;
				var ids = new HashSet<string>();
				int first = PageSize == int.MaxValue ? 0 : Math.Min(pageIndex, PageCount - 1) * PageSize;
				int last = PageSize == int.MaxValue ? all.Count : Math.Min(all.Count, first + PageSize);
				for (int visibleIndex = first; visibleIndex < last; visibleIndex++)
					pageRows.Add(CreateRow(all[visibleIndex], visibleIndex, leaves, ids));
				foreach (var view in pageRows)
				{
					OnHtmlRowCreated(new ASPxGridViewTableRowEventArgs(this, view.Row, view.DataRow, GridViewRowType.Data, view.VisibleIndex));
					if (view.DetailRow != null)
						OnHtmlRowCreated(new ASPxGridViewTableRowEventArgs(this, view.Row, view.DetailRow, GridViewRowType.Detail, view.VisibleIndex));
				}
				foreach (var view in pageRows)
				{
					foreach (var cell in view.Cells)
						OnHtmlDataCellPrepared(new ASPxGridViewTableDataCellEventArgs(this, view.Row, cell.Cell, cell.Column));
					OnHtmlRowPrepared(new ASPxGridViewTableRowEventArgs(this, view.Row, view.DataRow, GridViewRowType.Data, view.VisibleIndex));
				}
			}
			finally
			{
				building = false;
			}
		}

		private RowView CreateRow(GridRow row, int visibleIndex, List<GridViewDataColumn> leaves, HashSet<string> ids)
		{
			var view = new RowView { Row = row, VisibleIndex = visibleIndex, DataRow = new TableRow() };
			if (SettingsDetail.ShowDetailRow && SettingsDetail.ShowDetailButtons)
			{
				var e = new ASPxGridViewDetailRowButtonEventArgs(visibleIndex) { ButtonState = GridViewDetailRowButtonState.Visible };
				OnDetailRowGetButtonVisibility(e);
				view.ShowButton = e.ButtonState != GridViewDetailRowButtonState.Hidden;
			}
			for (int i = 0; i < leaves.Count; i++)
			{
				var column = leaves[i];
				var cell = new TableCell();
				view.DataRow.Cells.Add(cell);
				var value = Value(row, column.FieldName, false);
				var text = DisplayText(column, value, visibleIndex);
				GridViewDataItemTemplateContainer container = null;
				if (column.DataItemTemplate != null)
				{
					container = new GridViewDataItemTemplateContainer(this, row, visibleIndex, column, text);
					container.ID = "r" + visibleIndex.ToString(CultureInfo.InvariantCulture) + "c" + i.ToString(CultureInfo.InvariantCulture);
					container.EnableViewState = false;
					Controls.Add(container);
					column.DataItemTemplate.InstantiateIn(container);
					container.DataBind();
				}
				else if (column is GridViewDataCheckColumn)
					cell.Text = "<input type=\"checkbox\" disabled=\"disabled\"" + (value is bool && (bool)value ? " checked=\"checked\"" : "") + " />";
				else
					cell.Text = text.Length == 0 ? "&nbsp;" : column.EncodeHtml ? HttpUtility.HtmlEncode(text) : text;
				view.Cells.Add(new CellView { Column = column, Cell = cell, Container = container });
			}
			if (SettingsDetail.ShowDetailRow && Templates.DetailRow != null && expandedRows.Contains(row.Id))
			{
				view.DetailRow = new TableRow();
				view.DetailCell = new TableCell();
				view.DetailRow.Cells.Add(view.DetailCell);
				var id = "d" + SafeId(row.Id);
				if (!ids.Add(id))
					id += "_" + visibleIndex.ToString(CultureInfo.InvariantCulture);
				view.DetailContainer = new GridViewDetailRowTemplateContainer(this, row, visibleIndex) { ID = id, EnableViewState = false };
				Controls.Add(view.DetailContainer);
				Templates.DetailRow.InstantiateIn(view.DetailContainer);
				view.DetailContainer.DataBind();
			}
			return view;
		}

		private static string SafeId(string id)
		{
			var result = new StringBuilder(id.Length);
			foreach (var ch in id)
				result.Append(ch < 128 && char.IsLetterOrDigit(ch) ? ch : '_');
			return result.ToString();
		}

		#endregion

		#region Состояние между запросами

		/// <summary>
		/// Состояние таблицы хранится в ControlState (и при EnableViewState="false"); таблица, вложенная в строку
		/// детализации, берет свое состояние у главной таблицы (по ключу строки и ID), где бы ее ни создали заново.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			var container = Parent;
			while (container != null && !(container is GridViewDetailRowTemplateContainer))
				container = container.Parent;
			if (container != null)
			{
				var detail = (GridViewDetailRowTemplateContainer)container;
				var state = detail.Grid.nestedStates[detail.RowId + "|" + ID];
				if (state != null)
					LoadOwnState(state);
			}
			else if (Page != null)
				Page.RegisterRequiresControlState(this);
			base.OnInit(e);
		}

		/// <summary>Текущая строка, выбранная на клиенте; действия пользователя выполняются после LoadComplete страницы.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Page == null)
				return;
			if (!rowsLive && rows != null)
				rows.ForEach(SetKey); // ключ поля из ViewState известен только теперь
			if (Page.IsPostBack)
			{
				var focused = Page.Request.Form[ClientID + "_FK"];
				if (focused != null)
					focusedRow = focused.Length > 0 ? focused : null;
			}
			Page.LoadComplete += (sender, args) => ProcessPendingAction();
		}

		protected override object SaveControlState()
		{
			return new Pair(base.SaveControlState(), SaveOwnState());
		}

		protected override void LoadControlState(object savedState)
		{
			var state = savedState as Pair;
			if (state == null)
				return;
			base.LoadControlState(state.First);
			LoadOwnState(state.Second);
		}

		private object SaveOwnState()
		{
			if (ChildControlsCreated && pageRows != null)
			{
				var fresh = new Hashtable();
				foreach (DictionaryEntry entry in nestedStates)
					if (expandedRows.Contains(((string)entry.Key).Substring(0, ((string)entry.Key).LastIndexOf('|'))))
						fresh[entry.Key] = entry.Value;
				CollectNestedStates(fresh);
				nestedStates = fresh;
			}
			return new object[]
			{
				GridViewColumn.SaveColumns(Columns), pageIndex, expandedRows.ToArray(), selectedRows.ToArray(), focusedRow,
				filters.Keys.ToArray(), filters.Values.ToArray(), SaveRows(), nestedStates.Count > 0 ? nestedStates : null
			};
		}

		private void LoadOwnState(object savedState)
		{
			var state = savedState as object[];
			if (state == null || state.Length != 9)
				return;
			GridViewColumn.LoadColumns(Columns, (object[])state[0], AllDataColumns());
			pageIndex = (int)state[1];
			expandedRows = ((string[])state[2]).ToList();
			selectedRows = ((string[])state[3]).ToList();
			focusedRow = (string)state[4];
			var keys = (int[])state[5];
			var values = (string[])state[6];
			filters = new Dictionary<int, string>();
			for (int i = 0; i < keys.Length; i++)
				filters[keys[i]] = values[i];
			if (!rowsLive)
				LoadRows(state[7] as object[]);
			nestedStates = state[8] as Hashtable ?? new Hashtable();
			Invalidate(true);
		}

		/// <summary>Кэш строк: значения полей колонок, ключа, запрошенных страницей полей и простых свойств записи.</summary>
		private object SaveRows()
		{
			if (!EnableRowsCache || rows == null)
				return null;
			var fields = cachedFields;
			if (rowsLive)
			{
				var names = AllDataColumns().Select(column => column.FieldName).Concat(new[] { KeyFieldName }).Concat(requestedFields);
				if (rows.Count > 0)
					names = names.Concat(TypeDescriptor.GetProperties(rows[0].Item).Cast<PropertyDescriptor>()
						.Where(property => IsSimple(property.PropertyType)).Select(property => property.Name));
				fields = names.Where(name => !string.IsNullOrEmpty(name)).Distinct().ToArray();
			}
			var data = new object[rows.Count];
			for (int i = 0; i < rows.Count; i++)
			{
				var values = new object[fields.Length + 1];
				values[0] = rows[i].ListIndex;
				for (int j = 0; j < fields.Length; j++)
				{
					object value;
					try
					{
						value = Value(rows[i], fields[j], false);
					}
					catch (Exception)
					{
						value = null; // свойство записи, которое нельзя прочесть, в кэш не попадает
					}
					values[j + 1] = value is DBNull ? new Pair() : value != null && IsSimple(value.GetType()) ? value : null;
				}
				data[i] = values;
			}
			return new object[] { fields, data };
		}

		private void LoadRows(object[] saved)
		{
			if (saved == null)
				return;
			cachedFields = (string[])saved[0];
			rows = new List<GridRow>();
			foreach (object[] values in (object[])saved[1])
			{
				var item = new Dictionary<string, object>();
				for (int j = 0; j < cachedFields.Length; j++)
					item[cachedFields[j]] = values[j + 1] is Pair ? DBNull.Value : values[j + 1];
				var row = new GridRow { ListIndex = (int)values[0], Item = new CachedItem(item, "") };
				SetKey(row);
				rows.Add(row);
			}
			rowsLive = false;
		}

		/// <summary>Запоминает состояние таблиц, вложенных в строки детализации (по ключу строки и ID таблицы).</summary>
		private void CollectNestedStates(Hashtable states)
		{
			if (pageRows == null)
				return;
			foreach (var view in pageRows.Where(view => view.DetailContainer != null))
				foreach (var grid in NestedGrids(view.DetailContainer))
					states[view.Row.Id + "|" + grid.ID] = grid.SaveOwnState();
		}

		private static IEnumerable<ASPxGridView> NestedGrids(Control control)
		{
			foreach (Control child in control.Controls)
			{
				var grid = child as ASPxGridView;
				if (grid != null)
					yield return grid;
				else
					foreach (var inner in NestedGrids(child))
						yield return inner;
			}
		}

		/// <summary>Запись из кэша строк: значения по путям полей; вложенные пути видны DataBinder.Eval как свойства.</summary>
		private sealed class CachedItem : CustomTypeDescriptor
		{
			private readonly Dictionary<string, object> values;
			private readonly string prefix;

			public CachedItem(Dictionary<string, object> values, string prefix)
			{
				this.values = values;
				this.prefix = prefix;
			}

			public object GetValue(string field)
			{
				object value;
				return values.TryGetValue(prefix + field, out value) ? value : null;
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				return new PropertyDescriptorCollection(values.Keys.Where(key => key.StartsWith(prefix, StringComparison.Ordinal))
					.Select(key => key.Substring(prefix.Length).Split('.')[0]).Distinct()
					.Select(name => (PropertyDescriptor)new CachedProperty(name)).ToArray());
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				return GetProperties();
			}

			private sealed class CachedProperty : PropertyDescriptor
			{
				public CachedProperty(string name) : base(name, null) { }

				public override Type ComponentType { get { return typeof(CachedItem); } }
				public override bool IsReadOnly { get { return true; } }
				public override Type PropertyType { get { return typeof(object); } }
				public override bool CanResetValue(object component) { return false; }
				public override void ResetValue(object component) { }
				public override void SetValue(object component, object value) { throw new NotSupportedException(); }
				public override bool ShouldSerializeValue(object component) { return false; }

				public override object GetValue(object component)
				{
					var item = (CachedItem)component;
					object value;
					return item.values.TryGetValue(item.prefix + Name, out value) ? value : new CachedItem(item.values, item.prefix + Name + ".");
				}
			}
		}

		#endregion

		#region Действия пользователя

		private ASPxGridView RootGrid
		{
			get
			{
				var root = this;
				for (var control = Parent; control != null; control = control.Parent)
					if (control is ASPxGridView)
						root = (ASPxGridView)control;
				return root;
			}
		}

		/// <summary>Скрипт обратной отправки действия этой таблицы (через корневую таблицу).</summary>
		private string PostBackScript(string action, string tail = "")
		{
			var root = RootGrid;
			var path = root == this ? "" : UniqueID.Substring(root.UniqueID.Length + 1);
			return "__doPostBack(" + HttpUtility.JavaScriptStringEncode(root.UniqueID, true) + ","
				+ HttpUtility.JavaScriptStringEncode(path + "|" + action, true) + tail + ")";
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			pendingAction = eventArgument;
		}

		private void ProcessPendingAction()
		{
			var argument = pendingAction;
			pendingAction = null;
			if (argument == null)
				return;
			var parts = argument.Split(new[] { '|' }, 3);
			var grid = parts[0].Length == 0 ? this : FindControl(parts[0]) as ASPxGridView;
			if (grid != null && parts.Length > 1)
				grid.DoAction(parts[1], parts.Length > 2 ? parts[2] : "");
		}

		/// <summary>Действие: SORT|колонка, PAGE|страница, FILTER|колонка[|значение], EXP|ключ строки, CB|параметр.</summary>
		private void DoAction(string action, string parameter)
		{
			var all = AllDataColumns();
			int number;
			switch (action)
			{
				case "SORT":
					if (!int.TryParse(parameter, out number) || number < 0 || number >= all.Count || !IsSortable(all[number]))
						return;
					var descending = all[number].SortIndex >= 0 && !all[number].SortDescending;
					all.ForEach(column => column.SortIndex = -1);
					all[number].SortIndex = 0;
					all[number].SortDescending = descending;
					Invalidate(true);
					break;
				case "PAGE":
					if (int.TryParse(parameter, out number))
						PageIndex = number;
					break;
				case "FILTER":
					var filter = parameter.Split(new[] { '|' }, 2);
					if (!int.TryParse(filter[0], out number))
						return;
					if (filter.Length > 1)
						filters[number] = filter[1];
					else
						filters.Remove(number);
					pageIndex = 0;
					Invalidate(true);
					break;
				case "EXP":
					var visibleIndex = VisibleRows.FindIndex(row => row.Id == parameter);
					if (visibleIndex < 0)
						return;
					var expanded = !expandedRows.Contains(parameter);
					SetExpanded(parameter, expanded);
					OnDetailRowExpandedChanged(new ASPxGridViewDetailRowEventArgs(visibleIndex, expanded));
					break;
				case "CB":
					OnCustomCallback(new ASPxGridViewCustomCallbackEventArgs(parameter));
					break;
			}
		}

		internal void SetExpanded(string rowId, bool expanded)
		{
			if (expanded && !expandedRows.Contains(rowId))
			{
				if (SettingsDetail.AllowOnlyOneMasterRowExpanded)
					expandedRows.Clear();
				expandedRows.Add(rowId);
			}
			else if (!expanded)
				expandedRows.Remove(rowId);
			Invalidate(false);
		}

		internal string GetRowId(int visibleIndex)
		{
			var row = RowAt(visibleIndex);
			return row == null ? null : row.Id;
		}

		internal bool IsExpanded(int visibleIndex)
		{
			var row = RowAt(visibleIndex);
			return row != null && expandedRows.Contains(row.Id);
		}

		internal void CollapseAll()
		{
			expandedRows.Clear();
			Invalidate(false);
		}

		internal void SetSelected(int visibleIndex, bool selected)
		{
			var row = RowAt(visibleIndex);
			if (row == null)
				return;
			selectedRows.Remove(row.Id);
			if (selected)
			{
				selectedRows.Add(row.Id);
				focusedRow = row.Id;
			}
		}


		#endregion

		#region Вывод

		/// <summary>
		/// In this stub, any click or context menu on a data row focuses it and raises
		/// FocusedRowChanged. In DevExpress, the grid keeps a focused row only when
		/// SettingsBehavior.AllowFocusedRow is turned on.
		/// </summary>
		private const string ClientScriptCode = @"function dxgvInit(id, target, path, events) {
	var o = document.getElementById(id), t = document.getElementById(id + '_T'), f = document.getElementById(id + '_FK');
	if (!o || !t) return;
	function rows() { var r = []; for (var i = 0; i < t.rows.length; i++) if (t.rows[i].hasAttribute('data-index')) r.push(t.rows[i]); return r; }
	function row(i) { var r = rows(); for (var k = 0; k < r.length; k++) if (r[k].getAttribute('data-index') == String(i)) return r[k]; return null; }
	function own(n) { for (; n && n !== t; n = n.parentNode) if (n.tagName == 'TR' && n.hasAttribute('data-index') && n.closest('table') === t) return n; return null; }
	function index(tr) { return tr ? +tr.getAttribute('data-index') : -1; }
	function raise(name, tr, ev) { if (events[name]) events[name](o, { visibleIndex: index(tr), index: index(tr), objectType: 'row', htmlEvent: ev }); }
	function focus(tr) {
		var changed = o.focusedIndex !== index(tr);
		rows().forEach(function (r) { r.classList.toggle('dxgvFocusedRow', r === tr); });
		o.focusedIndex = index(tr);
		o.focusedKey = tr ? tr.getAttribute('data-key') : null;
		if (f) f.value = o.focusedKey || '';
		return changed;
	}
	o.PerformCallback = function (a) { __doPostBack(target, path + '|CB|' + (a == null ? '' : a)); };
	o.GetRowKey = function (i) { var r = row(i); return r ? r.getAttribute('data-key') : null; };
	o.GetFocusedRowIndex = function () { return o.focusedIndex; };
	o.SetFocusedRowIndex = function (i) { if (focus(row(i))) raise('FocusedRowChanged', row(i), null); };
	o.GetVisibleRowsOnPage = function () { return rows().length; };
	o.focusedIndex = -1;
	focus(rows().filter(function (r) { return r.classList.contains('dxgvFocusedRow'); })[0] || null);
	t.addEventListener('click', function (e) { var tr = own(e.target); if (!tr) return; if (focus(tr)) raise('FocusedRowChanged', tr, e); raise('RowClick', tr, e); });
	t.addEventListener('dblclick', function (e) { var tr = own(e.target); if (tr) raise('RowDblClick', tr, e); });
	t.addEventListener('contextmenu', function (e) { var tr = own(e.target); if (!tr) return; if (focus(tr)) raise('FocusedRowChanged', tr, e); raise('ContextMenu', tr, e); });
	if (events.Init) events.Init(o, {});
}";

		private const string DefaultStyles = "<style type=\"text/css\">:where(.dxgvTable){border-collapse:collapse}"
			+ ":where(.dxgvTable>tbody>tr>td,.dxgvTable>tbody>tr>th){border:1px solid #d0d0d0;padding:3px 5px}"
			+ ":where(.dxgvHeader){background:#f0f0f0;font-weight:normal;text-align:left}"
			+ ":where(.dxgvFocusedRow){outline:2px solid #5b8fd6;outline-offset:-2px}"
			+ ":where(.dxgvDetailCell){padding:0}:where(.dxgvPager){padding:4px}:where(.dxgvPager a,.dxgvPager span){margin-right:6px}</style>";

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page == null)
				return;
			Page.ClientScript.GetPostBackEventReference(RootGrid, "");
			Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxGridView), "dxgv", ClientScriptCode, true);
			Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxGridView), "dxgvStyles", DefaultStyles, false);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			EnsureChildControls();
			var leaves = GetVisibleDataColumns();
			bool buttons = SettingsDetail.ShowDetailRow;
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_T");
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvTable");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			if (Settings.ShowColumnHeaders && leaves.Count > 0)
				RenderHeader(writer, buttons);
			if (pageRows.Count == 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvEmptyDataRow");
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(1, leaves.Count + (buttons ? 1 : 0)).ToString(CultureInfo.InvariantCulture));
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.Write("Нет данных для отображения");
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			var focused = focusedRow ?? pageRows.Select(view => view.Row.Id).FirstOrDefault(selectedRows.Contains);
			foreach (var view in pageRows)
				RenderRow(writer, view, buttons, leaves.Count, focused);
			writer.RenderEndTag();
			RenderPager(writer);

			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_FK");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, ClientID + "_FK");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, focused ?? "");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			var root = RootGrid;
			writer.Write("<script type=\"text/javascript\">dxgvInit({0},{1},{2},{{{3}}});</script>",
				HttpUtility.JavaScriptStringEncode(ClientID, true), HttpUtility.JavaScriptStringEncode(root.UniqueID, true),
				HttpUtility.JavaScriptStringEncode(root == this ? "" : UniqueID.Substring(root.UniqueID.Length + 1), true),
				ClientSideEvents.ToScript());
		}

		/// <summary>Строки заголовков: по строке на уровень полос; колонка данных занимает строки до нижней.</summary>
		private void RenderHeader(HtmlTextWriter writer, bool buttons)
		{
			var levels = new List<List<GridViewColumn>>();
			CollectHeader(Columns, 0, levels);
			var all = AllDataColumns();
			for (int level = 0; level < levels.Count; level++)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvHeaderRow");
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				if (level == 0 && buttons)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvHeader");
					writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, levels.Count.ToString(CultureInfo.InvariantCulture));
					writer.AddStyleAttribute(HtmlTextWriterStyle.Width, ButtonColumnWidth);
					writer.RenderBeginTag(HtmlTextWriterTag.Th);
					writer.Write("&nbsp;");
					writer.RenderEndTag();
				}
				foreach (var column in levels[level])
				{
					var band = column as GridViewBandColumn;
					column.HeaderStyle.AddToRender(writer);
					if (!column.Width.IsEmpty)
						writer.AddStyleAttribute(HtmlTextWriterStyle.Width, column.Width.ToString(CultureInfo.InvariantCulture));
					writer.AddAttribute(HtmlTextWriterAttribute.Class, band != null ? "dxgvHeader dxgvBandHeader" : "dxgvHeader");
					if (band != null)
						writer.AddAttribute(HtmlTextWriterAttribute.Colspan, LeafCount(band).ToString(CultureInfo.InvariantCulture));
					else
						writer.AddAttribute(HtmlTextWriterAttribute.Rowspan, (levels.Count - level).ToString(CultureInfo.InvariantCulture));
					writer.RenderBeginTag(HtmlTextWriterTag.Th);
					if (band != null)
						writer.Write(column.Caption);
					else
						RenderHeaderContents(writer, (GridViewDataColumn)column, all.IndexOf((GridViewDataColumn)column));
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
		}

		private static void CollectHeader(GridViewColumnCollection columns, int level, List<List<GridViewColumn>> levels)
		{
			foreach (var column in Ordered(columns))
			{
				var band = column as GridViewBandColumn;
				if (band != null && LeafCount(band) == 0)
					continue;
				if (levels.Count <= level)
					levels.Add(new List<GridViewColumn>());
				levels[level].Add(column);
				if (band != null)
					CollectHeader(band.Columns, level + 1, levels);
			}
		}

		/// <summary>Заголовок колонки данных: ссылка сортировки, знак направления, список фильтра.</summary>
		private void RenderHeaderContents(HtmlTextWriter writer, GridViewDataColumn column, int number)
		{
			var caption = column.Caption.Length > 0 ? column.Caption : HttpUtility.HtmlEncode(column.FieldName);
			if (IsSortable(column))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvSortLink");
				writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + PostBackScript("SORT|" + number));
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write(caption);
				writer.RenderEndTag();
			}
			else
				writer.Write(caption);
			if (column.SortIndex >= 0)
				writer.Write(column.SortDescending ? " <span class=\"dxgvSortGlyph\">&#9660;</span>" : " <span class=\"dxgvSortGlyph\">&#9650;</span>");
			if (!HasHeaderFilter(column))
				return;

			var values = new[] { new FilterValue("(Все)", "", false) }.Concat((rows ?? new List<GridRow>()).Select(row => Value(row, column.FieldName, false))
				.GroupBy(InvariantString).Select(group => group.First()).OrderBy(value => value, Comparer<object>.Create(CompareValues))
				.Select(value => new FilterValue(value == null || value is DBNull || InvariantString(value).Length == 0 ? "(Пустые)" : FormatValue(column, value),
					InvariantString(value), true))).ToList();
			OnHeaderFilterFillItems(new ASPxGridViewHeaderFilterEventArgs(column, values));
			string current;
			filters.TryGetValue(number, out current);
			writer.Write("<br />");
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvHeaderFilter");
			writer.AddAttribute("onchange", PostBackScript("FILTER|" + number, "+(this.selectedIndex?'|'+this.value:'')"));
			writer.RenderBeginTag(HtmlTextWriterTag.Select);
			foreach (var value in values)
				RenderOption(writer, value.Value, value.DisplayText, value.IsFilterByValue ? current == value.Value : current == null);
			writer.RenderEndTag();
		}

		private static void RenderOption(HtmlTextWriter writer, string value, string text, bool selected)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Value, value);
			if (selected)
				writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
			writer.RenderBeginTag(HtmlTextWriterTag.Option);
			writer.WriteEncodedText(text ?? "");
			writer.RenderEndTag();
		}

		private void RenderRow(HtmlTextWriter writer, RowView view, bool buttons, int columnCount, string focused)
		{
			var row = view.DataRow;
			var css = row.CssClass;
			row.CssClass = "dxgvDataRow" + (selectedRows.Contains(view.Row.Id) ? " dxgvSelectedRow" : "")
				+ (view.Row.Id == focused ? " dxgvFocusedRow" : "") + (string.IsNullOrEmpty(css) ? "" : " " + css);
			row.Attributes["data-index"] = view.VisibleIndex.ToString(CultureInfo.InvariantCulture);
			if (view.Row.Key != null)
				row.Attributes["data-key"] = view.Row.Id;
			row.RenderBeginTag(writer);
			row.CssClass = css;
			if (buttons)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvDetailButton");
				writer.AddStyleAttribute(HtmlTextWriterStyle.Width, ButtonColumnWidth);
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				if (view.ShowButton)
				{
					var expanded = expandedRows.Contains(view.Row.Id);
					writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + PostBackScript("EXP|" + view.Row.Id));
					writer.AddAttribute(HtmlTextWriterAttribute.Title, expanded ? "Свернуть" : "Развернуть");
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(expanded ? "&minus;" : "+");
					writer.RenderEndTag();
				}
				else
					writer.Write("&nbsp;");
				writer.RenderEndTag();
			}
			foreach (var cellView in view.Cells)
			{
				var cell = cellView.Cell;
				var column = cellView.Column;
				if (cell.Width.IsEmpty && !column.Width.IsEmpty)
					cell.Width = column.Width;
				if (column.CellStyle.Wrap == DefaultBoolean.False)
					cell.Wrap = false;
				if (cell.HorizontalAlign == HorizontalAlign.NotSet)
					cell.HorizontalAlign = column.CellStyle.HorizontalAlign;
				column.CellStyle.Paddings.AddToRender(writer);
				cell.RenderBeginTag(writer);
				if (cellView.Container != null && cell.Text.Length == 0)
					cellView.Container.RenderControl(writer);
				else
					writer.Write(cell.Text);
				cell.RenderEndTag(writer);
			}
			row.RenderEndTag(writer);

			if (view.DetailRow == null)
				return;
			css = view.DetailRow.CssClass;
			view.DetailRow.CssClass = "dxgvDetailRow" + (string.IsNullOrEmpty(css) ? "" : " " + css);
			view.DetailRow.RenderBeginTag(writer);
			view.DetailRow.CssClass = css;
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvDetailIndent");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.RenderEndTag();
			view.DetailCell.CssClass = "dxgvDetailCell";
			view.DetailCell.ColumnSpan = Math.Max(1, columnCount);
			Styles.DetailCell.Paddings.AddToRender(writer);
			view.DetailCell.RenderBeginTag(writer);
			view.DetailContainer.RenderControl(writer);
			view.DetailCell.RenderEndTag(writer);
			view.DetailRow.RenderEndTag(writer);
		}

		/// <summary>Ссылки страниц под таблицей (если страниц больше одной).</summary>
		private void RenderPager(HtmlTextWriter writer)
		{
			var count = PageCount;
			if (SettingsPager.Mode != GridViewPagerMode.ShowPager || count <= 1)
				return;
			var current = Math.Min(pageIndex, count - 1);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvPager");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			if (current > 0)
				RenderPageLink(writer, current - 1, "&laquo;", "Предыдущая страница");
			for (int page = 0; page < count; page++)
			{
				var text = (page + 1).ToString(CultureInfo.InvariantCulture);
				if (page == current)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxgvPagerCurrent");
					writer.RenderBeginTag(HtmlTextWriterTag.B);
					writer.Write(text);
					writer.RenderEndTag();
				}
				else
					RenderPageLink(writer, page, text, "");
			}
			if (current < count - 1)
				RenderPageLink(writer, current + 1, "&raquo;", "Следующая страница");
			writer.RenderEndTag();
		}

		private void RenderPageLink(HtmlTextWriter writer, int page, string text, string title)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + PostBackScript("PAGE|" + page.ToString(CultureInfo.InvariantCulture)));
			if (title.Length > 0)
				writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.Write(text);
			writer.RenderEndTag();
		}

		#endregion

		#region События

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

		#endregion
	}

	#region Настройки

	public class ASPxGridViewSettings
	{
		internal ASPxGridViewSettings() { }

		public bool ShowColumnHeaders { get; set; } = true;

		/// <summary>Список фильтра в заголовках колонок данных (колонка может отказаться: Settings.AllowHeaderFilter="False").</summary>
		public bool ShowHeaderFilterButton { get; set; }
	}

	public class ASPxGridViewPagerSettings
	{
		internal ASPxGridViewPagerSettings() { }

		public GridViewPagerMode Mode { get; set; } = GridViewPagerMode.ShowPager;

		/// <summary>Число строк на странице.</summary>
		public int PageSize { get; set; } = 10;
	}

	public class ASPxGridViewDetailSettings
	{
		internal ASPxGridViewDetailSettings() { }

		public bool ShowDetailRow { get; set; }

		/// <summary>Показывать кнопки раскрытия строк.</summary>
		public bool ShowDetailButtons { get; set; } = true;

		/// <summary>Раскрытие строки сворачивает остальные.</summary>
		public bool AllowOnlyOneMasterRowExpanded { get; set; }
	}

	public class ASPxGridViewBehaviorSettings
	{
		internal ASPxGridViewBehaviorSettings() { }

		public ColumnResizeMode ColumnResizeMode { get; set; } = ColumnResizeMode.Disabled;

		/// <summary>Сортировка щелчком по заголовку колонки.</summary>
		public bool AllowSort { get; set; } = true;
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

		public HorizontalAlign HorizontalAlign { get; set; } = HorizontalAlign.NotSet;

		public Paddings Paddings { get; } = new Paddings();

		/// <summary>Добавляет стиль в выводимый элемент.</summary>
		internal void AddToRender(HtmlTextWriter writer)
		{
			if (Wrap == DefaultBoolean.False)
				writer.AddStyleAttribute(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			if (HorizontalAlign != HorizontalAlign.NotSet)
				writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, HorizontalAlign.ToString().ToLowerInvariant());
			Paddings.AddToRender(writer);
		}
	}

	public class GridViewTemplates
	{
		internal GridViewTemplates() { }

		/// <summary>Шаблон строки детализации.</summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDetailRowTemplateContainer))]
		public ITemplate DetailRow { get; set; }
	}

	/// <summary>Обработчики событий таблицы на клиенте: function(s, e) { ... }; e.visibleIndex — видимый индекс строки.</summary>
	public class GridViewClientSideEvents
	{
		internal GridViewClientSideEvents() { }

		public string RowClick { get; set; } = "";

		public string RowDblClick { get; set; } = "";

		public string FocusedRowChanged { get; set; } = "";

		public string ContextMenu { get; set; } = "";

		public string Init { get; set; } = "";

		internal string ToScript()
		{
			var handlers = new[] { "RowClick", "RowDblClick", "FocusedRowChanged", "ContextMenu", "Init" }
				.Zip(new[] { RowClick, RowDblClick, FocusedRowChanged, ContextMenu, Init }, (name, code) => new { name, code })
				.Where(x => !string.IsNullOrWhiteSpace(x.code));
			return string.Join(",", handlers.Select(x => x.name + ":" + x.code));
		}
	}

	/// <summary>Выбранные строки (хранятся по ключу строки).</summary>
	public class ASPxGridViewSelection
	{
		private readonly ASPxGridView grid;

		internal ASPxGridViewSelection(ASPxGridView grid)
		{
			this.grid = grid;
		}

		/// <summary>Выбирает строку и делает ее текущей.</summary>
		public void SelectRow(int visibleIndex)
		{
			// Here, selecting a row also makes it the focused row (SetSelected sets focusedRow).
			// In DevExpress, Selection.SelectRow only selects and leaves the focused row
			// unchanged.
			grid.SetSelected(visibleIndex, true);
		}

	}

	/// <summary>Раскрытые строки детализации (хранятся по ключу строки).</summary>
	public class ASPxGridViewDetailRows
	{
		private readonly ASPxGridView grid;

		internal ASPxGridViewDetailRows(ASPxGridView grid)
		{
			this.grid = grid;
		}

		public void ExpandRow(int visibleIndex)
		{
			SetExpanded(visibleIndex, true);
		}

		public bool IsVisible(int visibleIndex)
		{
			return grid.IsExpanded(visibleIndex);
		}

		public void CollapseAllRows()
		{
			grid.CollapseAll();
		}

		private void SetExpanded(int visibleIndex, bool expanded)
		{
			var id = grid.GetRowId(visibleIndex);
			if (id != null)
				grid.SetExpanded(id, expanded);
		}
	}

	#endregion

	#region Контейнеры шаблонов

	/// <summary>Контейнер шаблона строки таблицы: ссылка на таблицу, строку и ее запись.</summary>
	public class GridViewBaseTemplateContainer : Control, INamingContainer, IDataItemContainer
	{
		private readonly int listIndex;

		internal GridViewBaseTemplateContainer(ASPxGridView grid, ASPxGridView.GridRow row, int visibleIndex)
		{
			Grid = grid;
			VisibleIndex = visibleIndex;
			KeyValue = row.Key;
			DataItem = row.Item;
			RowId = row.Id;
			listIndex = row.ListIndex;
		}

		public ASPxGridView Grid { get; }

		public int VisibleIndex { get; }

		public object KeyValue { get; }

		/// <summary>Запись строки (из кэша строк — объект с полями, доступными через Eval).</summary>
		public object DataItem { get; }

		internal string RowId { get; }

		int IDataItemContainer.DataItemIndex
		{
			get { return listIndex; }
		}

		int IDataItemContainer.DisplayIndex
		{
			get { return VisibleIndex; }
		}
	}

	/// <summary>Контейнер шаблона ячейки (DataItemTemplate колонки).</summary>
	public class GridViewDataItemTemplateContainer : GridViewBaseTemplateContainer
	{
		internal GridViewDataItemTemplateContainer(ASPxGridView grid, ASPxGridView.GridRow row, int visibleIndex, GridViewDataColumn column, string text)
			: base(grid, row, visibleIndex)
		{
			Column = column;
			Text = text;
		}

		public GridViewDataColumn Column { get; }

		/// <summary>Текст значения ячейки (после формата и CustomColumnDisplayText).</summary>
		public string Text { get; }
	}

	/// <summary>Контейнер шаблона строки детализации (Templates.DetailRow).</summary>
	public class GridViewDetailRowTemplateContainer : GridViewBaseTemplateContainer
	{
		internal GridViewDetailRowTemplateContainer(ASPxGridView grid, ASPxGridView.GridRow row, int visibleIndex)
			: base(grid, row, visibleIndex) { }
	}

	#endregion

	#region Колонки

	/// <summary>Колонка таблицы.</summary>
	[ParseChildren(true), PersistChildren(false)]
	public abstract class GridViewColumn
	{
		public string Caption { get; set; } = "";

		public string Name { get; set; } = "";

		public Unit Width { get; set; }

		/// <summary>Место колонки среди видимых; -1 — по порядку в коллекции.</summary>
		public int VisibleIndex { get; set; } = -1;

		public bool Visible { get; set; } = true;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewCellStyle HeaderStyle { get; } = new GridViewCellStyle();

		/// <summary>Состояние колонки между запросами: тип, свойства, вложенные колонки.</summary>
		internal virtual List<object> SaveState()
		{
			return new List<object> { GetType().FullName, Caption, Name, Width.ToString(CultureInfo.InvariantCulture), VisibleIndex, Visible };
		}

		internal virtual void LoadState(object[] state, List<GridViewDataColumn> previous)
		{
			Caption = (string)state[1];
			Name = (string)state[2];
			Width = Unit.Parse((string)state[3], CultureInfo.InvariantCulture);
			VisibleIndex = (int)state[4];
			Visible = (bool)state[5];
		}

		internal static object[] SaveColumns(GridViewColumnCollection columns)
		{
			return columns.Select(column => (object)column.SaveState().ToArray()).ToArray();
		}

		/// <summary>
		/// Восстанавливает колонки: то же дерево колонок (разметка) получает сохраненные свойства; иначе (колонки,
		/// добавленные кодом) дерево создается заново, шаблоны берутся у прежних колонок с тем же полем и именем.
		/// </summary>
		internal static void LoadColumns(GridViewColumnCollection columns, object[] saved, List<GridViewDataColumn> previous)
		{
			if (saved == null)
				return;
			if (Shape(saved) != Shape(SaveColumns(columns)))
			{
				columns.Clear();
				foreach (object[] state in saved)
				{
					var type = typeof(GridViewColumn).Assembly.GetType((string)state[0]);
					if (type != null)
						columns.Add((GridViewColumn)Activator.CreateInstance(type));
				}
			}
			for (int i = 0; i < columns.Count; i++)
				columns[i].LoadState((object[])saved[i], previous);
		}

		private static string Shape(object[] saved)
		{
			return string.Join(",", saved.Cast<object[]>().Select(state =>
				(string)state[0] + (state.Length > 6 && state[6] is object[] ? "(" + Shape((object[])state[6]) + ")" : "")));
		}
	}

	/// <summary>Колонка с данными поля FieldName.</summary>
	public class GridViewDataColumn : GridViewColumn
	{
		private bool sortDescending;

		public string FieldName { get; set; } = "";

		/// <summary>Тип несвязанной колонки (ее значения дает событие CustomUnboundColumnData).</summary>
		public UnboundColumnType UnboundType { get; set; } = UnboundColumnType.Bound;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewCellStyle CellStyle { get; } = new GridViewCellStyle();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();

		/// <summary>Шаблон ячейки.</summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
		public ITemplate DataItemTemplate { get; set; }

		/// <summary>Место колонки в порядке сортировки; -1 — колонка не сортирует.</summary>
		public int SortIndex { get; set; } = -1;

		/// <summary>Направление сортировки (значения перечисления берутся по имени: Ascending, Descending, None).</summary>
		public ColumnSortOrder SortOrder
		{
			get
			{
				ColumnSortOrder value;
				return Enum.TryParse(SortIndex < 0 ? "None" : sortDescending ? "Descending" : "Ascending", out value) ? value : ColumnSortOrder.Ascending;
			}
			set
			{
				var name = value.ToString();
				sortDescending = name == "Descending";
				if (name == "None")
					SortIndex = -1;
				else if (SortIndex < 0)
					SortIndex = 0;
			}
		}

		internal bool SortDescending
		{
			get { return sortDescending; }
			set { sortDescending = value; }
		}

		/// <summary>Свойства показа значений (формат).</summary>
		internal virtual EditPropertiesBase EditProperties
		{
			get { return null; }
		}

		internal virtual string DisplayFormat
		{
			get { return EditProperties == null ? "" : EditProperties.DisplayFormatString; }
		}

		internal bool EncodeHtml
		{
			get { return EditProperties == null || EditProperties.EncodeHtml; }
		}

		internal override List<object> SaveState()
		{
			var state = base.SaveState();
			state.AddRange(new object[] { FieldName, (int)UnboundType, (int)CellStyle.Wrap, SortIndex, sortDescending,
				EditProperties == null ? "" : EditProperties.DisplayFormatString });
			return state;
		}

		internal override void LoadState(object[] state, List<GridViewDataColumn> previous)
		{
			base.LoadState(state, previous);
			FieldName = (string)state[6];
			UnboundType = (UnboundColumnType)(int)state[7];
			CellStyle.Wrap = (DefaultBoolean)(int)state[8];
			SortIndex = (int)state[9];
			sortDescending = (bool)state[10];
			if (EditProperties != null)
				EditProperties.DisplayFormatString = (string)state[11];
			if (DataItemTemplate == null)
				DataItemTemplate = previous.Where(column => column.FieldName == FieldName && column.Name == Name)
					.Select(column => column.DataItemTemplate).FirstOrDefault();
		}
	}

	/// <summary>Настройки колонки данных.</summary>
	public class GridViewDataColumnSettings
	{
		internal GridViewDataColumnSettings() { }

		/// <summary>Сортировка по щелчку на заголовке (Default — как у таблицы).</summary>
		public DefaultBoolean AllowSort { get; set; } = DefaultBoolean.Default;

		/// <summary>Список фильтра в заголовке (Default — как у таблицы, Settings.ShowHeaderFilterButton).</summary>
		public DefaultBoolean AllowHeaderFilter { get; set; } = DefaultBoolean.Default;

		/// <summary>Как сравниваются значения; Custom — событием CustomColumnSort.</summary>
		public ColumnSortMode SortMode { get; set; } = ColumnSortMode.Default;
	}

	/// <summary>Текстовая колонка с данными.</summary>
	public class GridViewDataTextColumn : GridViewDataColumn
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TextBoxProperties PropertiesTextEdit { get; } = new TextBoxProperties();

		internal override EditPropertiesBase EditProperties
		{
			get { return PropertiesTextEdit; }
		}
	}

	/// <summary>Колонка дат (без формата — короткая дата).</summary>
	public class GridViewDataDateColumn : GridViewDataColumn
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public DateEditProperties PropertiesDateEdit { get; } = new DateEditProperties();

		internal override EditPropertiesBase EditProperties
		{
			get { return PropertiesDateEdit; }
		}

		internal override string DisplayFormat
		{
			get { return PropertiesDateEdit.DisplayFormatString.Length > 0 ? PropertiesDateEdit.DisplayFormatString : "d"; }
		}
	}

	/// <summary>Колонка логических значений: недоступный флажок.</summary>
	public class GridViewDataCheckColumn : GridViewDataColumn
	{
	}

	/// <summary>Настройки показа значений колонки.</summary>
	public class EditPropertiesBase
	{
		internal EditPropertiesBase() { }

		/// <summary>Строка формата значения ("N", "dd.MM.yyyy", "{0:N2} кг" и т.п.).</summary>
		public string DisplayFormatString { get; set; } = "";

		/// <summary>Кодировать текст ячейки как HTML (false — текст выводится разметкой).</summary>
		public bool EncodeHtml { get; set; } = true;
	}

	/// <summary>Настройки показа значений текстовой колонки.</summary>
	public class TextBoxProperties : EditPropertiesBase
	{
		internal TextBoxProperties() { }
	}

	/// <summary>Настройки показа значений колонки дат.</summary>
	public class DateEditProperties : EditPropertiesBase
	{
		internal DateEditProperties() { }
	}

	/// <summary>Колонка-полоса, объединяющая вложенные колонки под общим заголовком.</summary>
	public class GridViewBandColumn : GridViewColumn
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

		internal override List<object> SaveState()
		{
			var state = base.SaveState();
			state.Add(SaveColumns(Columns));
			return state;
		}

		internal override void LoadState(object[] state, List<GridViewDataColumn> previous)
		{
			base.LoadState(state, previous);
			LoadColumns(Columns, (object[])state[6], previous);
		}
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
		Data,
		Detail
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
		private readonly ASPxGridView grid;
		private readonly ASPxGridView.GridRow gridRow;

		internal ASPxGridViewTableRowEventArgs(ASPxGridView grid, ASPxGridView.GridRow gridRow, TableRow row, GridViewRowType rowType, int visibleIndex)
		{
			this.grid = grid;
			this.gridRow = gridRow;
			Row = row;
			RowType = rowType;
			VisibleIndex = visibleIndex;
		}

		/// <summary>Строка таблицы (ее стиль и атрибуты выводятся).</summary>
		public TableRow Row { get; }

		public GridViewRowType RowType { get; }

		public int VisibleIndex { get; }

		public object KeyValue
		{
			get { return gridRow.Key; }
		}

		/// <summary>Значение поля записи строки.</summary>
		public object GetValue(string fieldName)
		{
			return grid.Value(gridRow, fieldName, true);
		}
	}

	/// <summary>Данные события ячейки таблицы.</summary>
	public class ASPxGridViewTableDataCellEventArgs : EventArgs
	{
		private readonly ASPxGridView grid;
		private readonly ASPxGridView.GridRow gridRow;

		internal ASPxGridViewTableDataCellEventArgs(ASPxGridView grid, ASPxGridView.GridRow gridRow, TableCell cell, GridViewDataColumn dataColumn)
		{
			this.grid = grid;
			this.gridRow = gridRow;
			Cell = cell;
			DataColumn = dataColumn;
		}

		/// <summary>Ячейка таблицы (ее стиль, атрибуты и Text выводятся).</summary>
		public TableCell Cell { get; }

		public GridViewDataColumn DataColumn { get; }


		/// <summary>Значение поля записи строки.</summary>
		public object GetValue(string fieldName)
		{
			return grid.Value(gridRow, fieldName, true);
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

	/// <summary>Данные события CustomColumnSort: сравнение двух значений (для порядка по возрастанию).</summary>
	public class CustomColumnSortEventArgs : EventArgs
	{
		internal CustomColumnSortEventArgs(GridViewDataColumn column, object value1, object value2)
		{
			Column = column;
			Value1 = value1;
			Value2 = value2;
		}

		public GridViewDataColumn Column { get; }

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

		/// <summary>Значение поля строкой (перечисление — именем, логическое — True/False, пустое — "").</summary>
		public string Value { get; }

		/// <summary>true — фильтр по значению поля (а не особый пункт вроде «все»).</summary>
		public bool IsFilterByValue { get; }

		/// <summary>true — пункт без значения поля: для пустых значений или «все».</summary>
		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(Value); }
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

	/// <summary>Данные события CustomCallback (аргумент PerformCallback на клиенте).</summary>
	public class ASPxGridViewCustomCallbackEventArgs : EventArgs
	{
		internal ASPxGridViewCustomCallbackEventArgs(string parameters)
		{
			Parameters = parameters;
		}

		public string Parameters { get; }
	}

	#endregion
}
