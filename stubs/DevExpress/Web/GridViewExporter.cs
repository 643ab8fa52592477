// Заменитель DevExpress.Web: экспортер таблицы ASPxGridView в файлы PDF, XLS, XLSX, RTF, отдаваемые в ответ.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraPrinting;

namespace DevExpress.Web
{
	/// <summary>
	/// Экспорт таблицы GridViewID в файл, отдаваемый в ответ: видимые колонки (заголовки полос и колонок)
	/// и строки данных в порядке таблицы с текстом, как он показан. Служит и печатаемым компонентом (PrintableComponentLink).
	/// </summary>
	public class ASPxGridViewExporter : Control, IDocumentSource
	{
		private static readonly MethodInfo RaiseDisplayText = typeof(ASPxGridView).GetMethod("OnCustomColumnDisplayText",
			BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(ASPxGridViewColumnDisplayTextEventArgs) }, null);

		/// <summary>ID экспортируемой таблицы (ищется в контейнерах имен экспортера).</summary>
		public string GridViewID
		{
			get { return (string)ViewState["GridViewID"] ?? ""; }
			set { ViewState["GridViewID"] = value; }
		}

		/// <summary>Имя файла без расширения, если оно не передано в Write...ToResponse.</summary>
		public string FileName
		{
			get { return (string)ViewState["FileName"] ?? ""; }
			set { ViewState["FileName"] = value; }
		}

		public void WritePdfToResponse(string fileName)
		{
			WriteToResponse(fileName, "pdf", "application/pdf", (ps, stream) => ps.ExportToPdf(stream));
		}

		public void WriteXlsToResponse(string fileName)
		{
			WriteToResponse(fileName, "xls", "application/vnd.ms-excel", (ps, stream) => ps.ExportToXls(stream));
		}

		public void WriteXlsxToResponse(string fileName)
		{
			WriteToResponse(fileName, "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", (ps, stream) => ps.ExportToXlsx(stream));
		}

		public void WriteRtfToResponse(string fileName)
		{
			WriteToResponse(fileName, "rtf", "application/rtf", (ps, stream) => ps.ExportToRtf(stream));
		}

		/// <summary>Строит документ таблицы (широкая таблица — на альбомных страницах), отдает файл и завершает ответ.</summary>
		private void WriteToResponse(string fileName, string extension, string contentType, Action<PrintingSystem, Stream> export)
		{
			var grid = FindGrid();
			using (var ps = new PrintingSystem())
			using (var stream = new MemoryStream())
			{
				// Page orientation follows the total column width here, while the DevExpress
				// exporter has its own Landscape setting, which is off by default.
				ps.Landscape = GetColumns(grid).Sum(column => ColumnWidth(column.Key)) > ps.ContentWidth;
				foreach (var row in CreateRows(grid, ps.ContentWidth))
					ps.AddRow(row);
				export(ps, stream);
				var name = string.IsNullOrEmpty(fileName) ? (FileName.Length > 0 ? FileName : GridViewID) : fileName;
				name = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || "<>:\"/\\|?*".IndexOf(c) >= 0 ? '_' : c).ToArray()) + "." + extension;
				var response = HttpContext.Current.Response;
				response.Clear();
				response.ContentType = contentType;
				response.AddHeader("Content-Disposition", ContentDisposition(name));
				response.BinaryWrite(stream.ToArray());
				response.End();
			}
		}

		/// <summary>Заголовок Content-Disposition: имя ASCII (прочие знаки — «_») и имя UTF-8 по RFC 5987.</summary>
		internal static string ContentDisposition(string fileName)
		{
			var encoded = new StringBuilder();
			foreach (var b in Encoding.UTF8.GetBytes(fileName))
			{
				if (b < 128 && (char.IsLetterOrDigit((char)b) || "!#$&+-.^_`|~".IndexOf((char)b) >= 0))
					encoded.Append((char)b);
				else
					encoded.Append('%').Append(b.ToString("X2"));
			}
			var ascii = new string(fileName.Select(c => c < 32 || c > 126 || c == '"' || c == '\\' ? '_' : c).ToArray());
			return "attachment; filename=\"" + ascii + "\"; filename*=UTF-8''" + encoded;
		}

		private ASPxGridView FindGrid()
		{
			for (var container = NamingContainer; container != null; container = container.NamingContainer)
			{
				var grid = container.FindControl(GridViewID) as ASPxGridView;
				if (grid != null)
					return grid;
			}
			throw new InvalidOperationException("ASPxGridViewExporter: не найдена таблица с ID \"" + GridViewID + "\".");
		}

		IEnumerable<DocumentRow> IDocumentSource.CreateRows(PrintingSystem ps)
		{
			return CreateRows(FindGrid(), ps.ContentWidth);
		}

		private static float ColumnWidth(GridViewColumn column)
		{
			return column.Width.Type == UnitType.Pixel && column.Width.Value > 0 ? (float)column.Width.Value : 100;
		}

		/// <summary>Видимые колонки данных по порядку и полосы, в которые они вложены (от внешней).</summary>
		private static List<KeyValuePair<GridViewDataColumn, GridViewBandColumn[]>> GetColumns(ASPxGridView grid)
		{
			var result = new List<KeyValuePair<GridViewDataColumn, GridViewBandColumn[]>>();
			AddColumns(grid.Columns, new GridViewBandColumn[0], result);
			return result;
		}

		private static void AddColumns(GridViewColumnCollection columns, GridViewBandColumn[] bands, List<KeyValuePair<GridViewDataColumn, GridViewBandColumn[]>> result)
		{
			foreach (var column in columns.Select((column, index) => new { column, index }).Where(item => item.column.Visible)
				.OrderBy(item => item.column.VisibleIndex >= 0 ? item.column.VisibleIndex : item.index).Select(item => item.column))
			{
				var band = column as GridViewBandColumn;
				if (band != null)
					AddColumns(band.Columns, bands.Concat(new[] { band }).ToArray(), result);
				else if (column is GridViewDataColumn)
					result.Add(new KeyValuePair<GridViewDataColumn, GridViewBandColumn[]>((GridViewDataColumn)column, bands));
			}
		}

		/// <summary>Строки таблицы: заголовки (по строке на уровень полос) и строки данных; ширины колонок сжимаются до ширины страницы.</summary>
		private static List<DocumentRow> CreateRows(ASPxGridView grid, float pageWidth)
		{
			var columns = GetColumns(grid);
			var scale = Math.Min(1, pageWidth / Math.Max(1, columns.Sum(column => ColumnWidth(column.Key))));
			var x = new float[columns.Count + 1];
			for (var i = 0; i < columns.Count; i++)
				x[i + 1] = x[i] + ColumnWidth(columns[i].Key) * scale;
			var rows = new List<DocumentRow>();
			var levels = columns.Count == 0 ? 1 : columns.Max(column => column.Value.Length) + 1;
			for (var level = 0; level < levels; level++)
			{
				var row = new DocumentRow { IsTable = true };
				object previous = null;
				for (var i = 0; i < columns.Count; i++)
				{
					var bands = columns[i].Value;
					var key = level < bands.Length ? bands[level] : (object)i;
					if (key == previous && key is GridViewBandColumn)
					{
						var cell = row.Cells[row.Cells.Count - 1];
						cell.ColumnSpan++;
						cell.Width += x[i + 1] - x[i];
						continue;
					}
					previous = key;
					var caption = level < bands.Length ? bands[level].Caption : level == bands.Length ? Caption(columns[i].Key) : "";
					row.Cells.Add(new DocumentCell(HttpUtility.HtmlDecode(caption), null, i, x[i], x[i + 1] - x[i]) { Bold = true, Border = true, Alignment = StringAlignment.Center, FontSize = 11 });
				}
				row.FitText();
				rows.Add(row);
			}
			var fields = columns.Select(column => column.Key.FieldName).ToArray();
			// After the header rows, only data rows are produced; no footer or total summary rows
			// are written, unlike the DevExpress exporter, which can output them.
			for (var index = 0; index < grid.VisibleRowCount; index++)
			{
				var values = GetRowValues(grid, index, fields);
				var row = new DocumentRow { IsTable = true };
				for (var i = 0; i < columns.Count; i++)
				{
					var value = values[i] == DBNull.Value ? null : values[i];
					var text = FormatValue(columns[i].Key, value);
					var shown = DisplayText(grid, columns[i].Key, index, values[i], text);
					var typed = shown == text && (value is DateTime || value is decimal || value != null && value.GetType().IsPrimitive && !(value is bool) && !(value is char));
					var format = (columns[i].Key as GridViewDataTextColumn)?.PropertiesTextEdit.DisplayFormatString ?? "";
					row.Cells.Add(new DocumentCell(shown, typed ? value : null, i, x[i], x[i + 1] - x[i])
					{
						Border = true,
						FontSize = 11,
						Alignment = typed && !(value is DateTime) ? StringAlignment.Far : StringAlignment.Near,
						Format = format.Trim('{', '}', '0', ':') == "N" ? "#,##0.00" : ""
					});
				}
				row.FitText();
				rows.Add(row);
			}
			return rows;
		}

		private static string Caption(GridViewColumn column)
		{
			return column.Caption.Length > 0 ? column.Caption : (column as GridViewDataColumn)?.FieldName ?? column.Name;
		}

		/// <summary>Значения полей строки таблицы; если таблица их не дает — из записи источника данных.</summary>
		private static object[] GetRowValues(ASPxGridView grid, int visibleIndex, string[] fields)
		{
			if (fields.Length == 0)
				return new object[0];
			try
			{
				var values = grid.GetRowValues(visibleIndex, fields);
				return fields.Length == 1 ? new[] { values } : (object[])values;
			}
			catch (NotImplementedException)
			{
				var listSource = grid.DataSource as IListSource;
				var item = (listSource != null ? listSource.GetList() : (IEnumerable)grid.DataSource).Cast<object>().ElementAt(visibleIndex);
				var properties = TypeDescriptor.GetProperties(item);
				return fields.Select(field => properties.Find(field, true)?.GetValue(item)).ToArray();
			}
		}

		private static string FormatValue(GridViewDataColumn column, object value)
		{
			if (value == null)
				return "";
			var format = (column as GridViewDataTextColumn)?.PropertiesTextEdit.DisplayFormatString ?? "";
			if (format.Contains("{"))
				return string.Format(format, value);
			var formattable = value as IFormattable;
			return format.Length > 0 && formattable != null ? formattable.ToString(format, null) : value.ToString();
		}

		/// <summary>Текст ячейки, как его показывает таблица: с обработкой события CustomColumnDisplayText таблицы.</summary>
		private static string DisplayText(ASPxGridView grid, GridViewDataColumn column, int visibleIndex, object value, string text)
		{
			if (RaiseDisplayText == null)
				return text;
			ASPxGridViewColumnDisplayTextEventArgs args;
			try
			{
				args = (ASPxGridViewColumnDisplayTextEventArgs)Activator.CreateInstance(typeof(ASPxGridViewColumnDisplayTextEventArgs),
					BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { column, visibleIndex, value, text }, null);
			}
			catch (MissingMethodException)
			{
				return text;
			}
			try
			{
				RaiseDisplayText.Invoke(grid, new object[] { args });
			}
			catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
			return args.DisplayText ?? "";
		}
	}
}
