// Заменитель экспорта DevExpress (XtraPrinting): запись документа системы печати в PDF (PDFsharp), XLS и XLSX (NPOI), RTF.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.XtraCharts;
using DevExpress.XtraPrinting;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.Export
{
	/// <summary>
	/// Запись страниц документа (строк текста, таблиц и рисунков) в файлы. Размеры документа — в пикселях (1/96 дюйма).
	/// PDF повторяет страницы документа с рисунками; XLS, XLSX и RTF вместо рисунков выводят их таблицы данных.
	/// </summary>
	internal static class DocumentWriter
	{
		#region PDF

		private static readonly object fontLock = new object();

		internal static void WritePdf(PrintingSystem ps, Stream stream)
		{
			lock (fontLock)
			{
				if (GlobalFontSettings.FontResolver == null)
					GlobalFontSettings.FontResolver = new FileFontResolver();
			}
			var document = new PdfDocument();
			foreach (var page in ps.Pages)
			{
				var pdfPage = document.AddPage();
				float width = page.Landscape ? Page.A4Height : Page.A4Width, height = page.Landscape ? Page.A4Width : Page.A4Height;
				float margin = PrintingSystem.Margin, contentWidth = width - 2 * margin;
				pdfPage.Width = XUnit.FromPoint(width * 0.75);
				pdfPage.Height = XUnit.FromPoint(height * 0.75);
				using (var gfx = XGraphics.FromPdfPage(pdfPage))
				{
					gfx.ScaleTransform(0.75);
					if (page.HeaderFooter != null && page.HeaderFooter.Header.Content.Count > 0)
					{
						DrawText(gfx, string.Join("    ", page.HeaderFooter.Header.Content), new XRect(margin, margin, contentWidth, PrintingSystem.HeaderHeight), 12, false, Color.DimGray, StringAlignment.Near);
						gfx.DrawLine(XPens.Gray, margin, margin + PrintingSystem.HeaderHeight - 6, width - margin, margin + PrintingSystem.HeaderHeight - 6);
					}
					var y = margin + PrintingSystem.HeaderHeight;
					foreach (var row in page.Rows.Where(row => !row.OnlyWithoutPictures))
					{
						if (row.Drawing != null)
						{
							var scale = row.Height / row.Drawing.Height;
							var state = gfx.Save();
							gfx.TranslateTransform(margin, y);
							gfx.ScaleTransform(scale);
							DrawChart(gfx, row.Drawing);
							gfx.Restore(state);
						}
						foreach (var cell in row.Cells)
						{
							var rect = new XRect(margin + cell.X, y, cell.Width, row.Height);
							if (cell.Border)
								gfx.DrawRectangle(new XPen(XColors.Gray, 0.75), rect);
							rect.Inflate(-3, row.IsTable ? -3 : 0);
							DrawText(gfx, cell.Text, rect, cell.FontSize, cell.Bold, cell.Color, cell.Alignment, cell.NoWrap);
						}
						y += row.Height;
					}
					int number, count;
					ps.GetPageNumber(page, out number, out count);
					DrawText(gfx, string.Format("Страница {0} из {1}", number, count), new XRect(margin, height - margin, contentWidth, PrintingSystem.FooterHeight), 11, false, Color.DimGray, StringAlignment.Center);
				}
			}
			if (document.PageCount == 0)
				document.AddPage();
			document.Save(stream, false);
		}

		private static XFont CreateFont(float size, bool bold)
		{
			return new XFont("Arial", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
		}

		private static XColor ToXColor(Color color)
		{
			return XColor.FromArgb(color.A, color.R, color.G, color.B);
		}

		/// <summary>Выводит текст в прямоугольник сверху, перенося по словам (слишком длинное слово — по буквам), если перенос не запрещен.</summary>
		private static void DrawText(XGraphics gfx, string text, XRect rect, float size, bool bold, Color color, StringAlignment alignment, bool noWrap = false)
		{
			var font = CreateFont(size, bold);
			var measured = gfx.MeasureString(text, font).Width;
			if (text.IndexOf(' ') < 0 && measured > rect.Width && rect.Width > 0)
				font = CreateFont(size = Math.Max(size * 0.6f, (float)(size * rect.Width / measured)), bold);
			var brush = new XSolidBrush(ToXColor(color));
			var format = alignment == StringAlignment.Center ? XStringFormats.TopCenter : alignment == StringAlignment.Far ? XStringFormats.TopRight : XStringFormats.TopLeft;
			var x = alignment == StringAlignment.Center ? rect.X + rect.Width / 2 : alignment == StringAlignment.Far ? rect.Right : rect.X;
			var y = rect.Y;
			foreach (var line in noWrap ? text.Split('\n') : WrapText(gfx, font, text, rect.Width))
			{
				gfx.DrawString(line, font, brush, x, y, format);
				y += size * 1.25;
			}
		}

		private static IEnumerable<string> WrapText(XGraphics gfx, XFont font, string text, double width)
		{
			foreach (var paragraph in text.Replace("\r", "").Split('\n'))
			{
				var line = "";
				foreach (var word in paragraph.Split(' '))
				{
					var candidate = line.Length == 0 ? word : line + " " + word;
					if (gfx.MeasureString(candidate, font).Width <= width)
					{
						line = candidate;
						continue;
					}
					if (line.Length > 0)
						yield return line;
					line = word;
					while (line.Length > 1 && gfx.MeasureString(line, font).Width > width)
					{
						var length = line.Length - 1;
						while (length > 1 && gfx.MeasureString(line.Substring(0, length), font).Width > width)
							length--;
						yield return line.Substring(0, length);
						line = line.Substring(length);
					}
				}
				yield return line;
			}
		}

		/// <summary>Рисует фигуры диаграммы в ее координатах.</summary>
		private static void DrawChart(XGraphics gfx, ChartDrawing drawing)
		{
			foreach (var shape in drawing.Shapes)
			{
				var state = gfx.Save();
				if (!shape.Clip.IsEmpty)
					gfx.IntersectClip(new XRect(shape.Clip.X, shape.Clip.Y, shape.Clip.Width, shape.Clip.Height));
				var color = ToXColor(shape.Color);
				var points = shape.Points.Select(point => new XPoint(point.X, point.Y)).ToArray();
				switch (shape.Kind)
				{
					case ChartShapeKind.Line:
						if (points.Length > 1)
							gfx.DrawLines(new XPen(color, shape.Thickness) { LineJoin = XLineJoin.Round }, points);
						break;
					case ChartShapeKind.Rect:
						gfx.DrawRectangle(new XSolidBrush(color), points[0].X, points[0].Y, points[1].X, points[1].Y);
						break;
					case ChartShapeKind.Circle:
						gfx.DrawEllipse(new XSolidBrush(color), points[0].X - shape.Thickness, points[0].Y - shape.Thickness, 2 * shape.Thickness, 2 * shape.Thickness);
						break;
					case ChartShapeKind.Text:
						if (shape.Vertical)
							gfx.RotateAtTransform(-90, points[0]);
						var format = shape.Anchor == StringAlignment.Center ? XStringFormats.BaseLineCenter : shape.Anchor == StringAlignment.Far ? XStringFormats.BaseLineRight : XStringFormats.BaseLineLeft;
						gfx.DrawString(shape.Text, CreateFont(shape.FontSize, shape.Bold), new XSolidBrush(color), points[0], format);
						break;
				}
				gfx.Restore(state);
			}
		}

		/// <summary>Шрифты для PDF: файлы TrueType системы (DejaVu Sans, Arial, иначе первый найденный).</summary>
		private class FileFontResolver : IFontResolver
		{
			private static readonly string[] Folders = { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };
			private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

			public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
			{
				var bold = isBold && FindFile(true) != null;
				return new FontResolverInfo(bold ? "bold" : "regular", isBold && !bold, isItalic);
			}

			public byte[] GetFont(string faceName)
			{
				lock (files)
				{
					byte[] data;
					if (!files.TryGetValue(faceName, out data))
						files[faceName] = data = File.ReadAllBytes(FindFile(faceName == "bold"));
					return data;
				}
			}

			private static string FindFile(bool bold)
			{
				var names = bold ? new[] { "DejaVuSans-Bold.ttf", "arialbd.ttf", "LiberationSans-Bold.ttf" } : new[] { "DejaVuSans.ttf", "arial.ttf", "LiberationSans-Regular.ttf" };
				var fonts = Folders.Where(folder => !string.IsNullOrEmpty(folder) && Directory.Exists(folder))
					.SelectMany(folder => Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories)).ToList();
				var file = names.Select(name => fonts.FirstOrDefault(path => string.Equals(Path.GetFileName(path), name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(path => path != null);
				if (file == null && !bold)
					file = fonts.FirstOrDefault();
				if (file == null && !bold)
					throw new FileNotFoundException("Для экспорта в PDF нужен шрифт TrueType (например, пакет fonts-dejavu-core), в /usr/share/fonts его нет.");
				return file;
			}
		}

		#endregion

		#region XLS, XLSX

		internal static void WriteXls(PrintingSystem ps, Stream stream, bool xlsx)
		{
			IWorkbook workbook = xlsx ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
			var sheet = workbook.CreateSheet("Лист1");
			var styles = new Dictionary<string, ICellStyle>();
			var widths = new Dictionary<int, float>();
			var index = 0;
			foreach (var row in ps.Pages.SelectMany(page => page.Rows).Where(row => row.Drawing == null))
			{
				var sheetRow = sheet.CreateRow(index);
				if (!row.IsTable)
					sheetRow.HeightInPoints = Math.Max(15, row.Height * 0.75f);
				foreach (var cell in row.Cells)
				{
					var sheetCell = sheetRow.CreateCell(cell.Column);
					var value = cell.Value;
					if (value is DateTime)
						sheetCell.SetCellValue((DateTime)value);
					else if (value != null && value.GetType().IsPrimitive && !(value is bool) && !(value is char) || value is decimal)
						sheetCell.SetCellValue(value is float ? double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : Convert.ToDouble(value));
					else
						sheetCell.SetCellValue(cell.Text);
					var format = value is DateTime && cell.Format.Length == 0 ? "dd.mm.yyyy hh:mm" : cell.Format;
					var wrap = row.IsTable && !cell.NoWrap && cell.Value == null;
					var key = string.Join("|", cell.Bold, cell.FontSize, cell.Border, format, cell.Alignment, wrap);
					ICellStyle style;
					if (!styles.TryGetValue(key, out style))
						styles[key] = style = CreateStyle(workbook, cell, format, wrap);
					sheetCell.CellStyle = style;
					if (cell.ColumnSpan > 1)
						sheet.AddMergedRegion(new CellRangeAddress(index, index, cell.Column, cell.Column + cell.ColumnSpan - 1));
					else if (row.IsTable)
						widths[cell.Column] = Math.Max(widths.ContainsKey(cell.Column) ? widths[cell.Column] : 0, cell.Width);
				}
				index++;
			}
			foreach (var width in widths)
				sheet.SetColumnWidth(width.Key, Math.Min(255 * 256, (int)(width.Value / 7 * 256)));
			workbook.Write(stream, true);
		}

		private static ICellStyle CreateStyle(IWorkbook workbook, DocumentCell cell, string format, bool wrap)
		{
			var style = workbook.CreateCellStyle();
			var font = workbook.CreateFont();
			font.FontName = "Arial";
			font.FontHeightInPoints = Math.Max(6, Math.Round(cell.FontSize * 0.75));
			font.IsBold = cell.Bold;
			style.SetFont(font);
			style.WrapText = wrap;
			style.VerticalAlignment = VerticalAlignment.Top;
			style.Alignment = cell.Alignment == StringAlignment.Center ? HorizontalAlignment.Center : cell.Alignment == StringAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			if (cell.Border)
				style.BorderTop = style.BorderBottom = style.BorderLeft = style.BorderRight = BorderStyle.Thin;
			if (format.Length > 0)
				style.DataFormat = workbook.CreateDataFormat().GetFormat(format);
			return style;
		}

		#endregion

		#region RTF

		internal static void WriteRtf(PrintingSystem ps, Stream stream)
		{
			var rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1251\deff0{\fonttbl{\f0\fswiss\fcharset204 Arial;}}{\colortbl;\red0\green0\blue0;}");
			var first = ps.Pages.FirstOrDefault();
			if (first != null)
			{
				const int twips = 15;
				int width = (int)(first.Landscape ? Page.A4Height : Page.A4Width) * twips, height = (int)(first.Landscape ? Page.A4Width : Page.A4Height) * twips, margin = (int)PrintingSystem.Margin * twips;
				rtf.AppendFormat(@"\paperw{0}\paperh{1}\margl{2}\margr{2}\margt{2}\margb{2}{3}", width, height, margin, first.Landscape ? @"\landscape" : "");
				if (first.HeaderFooter != null && first.HeaderFooter.Header.Content.Count > 0)
					rtf.Append(@"{\header\pard\fs18 ").Append(RtfText(string.Join("    ", first.HeaderFooter.Header.Content))).Append(@"\par}");
				rtf.Append(@"{\footer\pard\qc\fs16 ").Append(RtfText("Страница ")).Append(@"{\field{\*\fldinst PAGE}}").Append(RtfText(" из ")).Append(@"{\field{\*\fldinst NUMPAGES}}\par}");
			}
			PrintingSystem owner = null;
			foreach (var page in ps.Pages)
			{
				if (owner != null && page.Owner != owner)
					rtf.Append(@"\page");
				owner = page.Owner;
				foreach (var row in page.Rows.Where(row => row.Drawing == null))
				{
					if (row.IsTable)
					{
						rtf.Append(@"\trowd\trgaph60\trleft0");
						foreach (var cell in row.Cells)
							rtf.Append(@"\clbrdrt\brdrs\brdrw10\clbrdrl\brdrs\brdrw10\clbrdrb\brdrs\brdrw10\clbrdrr\brdrs\brdrw10\cellx").Append((int)((cell.X + cell.Width) * 15));
						foreach (var cell in row.Cells)
							rtf.Append(@"\pard\intbl").Append(RtfFormat(cell)).Append(RtfText(cell.Text)).Append(@"\cell");
						rtf.Append(@"\row").AppendLine();
					}
					else if (row.Cells.Count == 0)
						rtf.Append(@"\pard\sl").Append((int)(-row.Height * 15)).Append(@"\slmult0\par").AppendLine();
					else
					{
						rtf.Append(@"\pard\li").Append((int)(row.Cells[0].X * 15));
						foreach (var cell in row.Cells)
							rtf.Append(RtfFormat(cell)).Append(RtfText(cell.Text)).Append(cell == row.Cells[row.Cells.Count - 1] ? "" : @"\tab");
						rtf.Append(@"\par").AppendLine();
					}
				}
			}
			rtf.Append("}");
			var bytes = Encoding.ASCII.GetBytes(rtf.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}

		private static string RtfFormat(DocumentCell cell)
		{
			return string.Format(@"\plain\f0\fs{0}{1}{2} ", (int)Math.Round(cell.FontSize * 1.5), cell.Bold ? @"\b" : "", cell.Alignment == StringAlignment.Center ? @"\qc" : cell.Alignment == StringAlignment.Far ? @"\qr" : "");
		}

		/// <summary>Текст RTF: служебные знаки экранированы, не-ASCII — как \uN с заменой в кодировке 1251 для старых читателей.</summary>
		private static string RtfText(string text)
		{
			var result = new StringBuilder();
			foreach (var c in text.Replace("\r", ""))
			{
				if (c == '\\' || c == '{' || c == '}')
					result.Append('\\').Append(c);
				else if (c == '\n')
					result.Append(@"\line ");
				else if (c == '\t')
					result.Append(@"\tab ");
				else if (c < 128)
					result.Append(c);
				else
				{
					var ansi = c >= 'А' && c <= 'я' ? c - 'А' + 0xC0 : c == 'Ё' ? 0xA8 : c == 'ё' ? 0xB8 : c == '№' ? 0xB9 : c == '°' ? 0xB0 : '?';
					result.Append(@"\u").Append((short)c).Append(@"\'").Append(ansi.ToString("x2"));
				}
			}
			return result.ToString();
		}

		#endregion
	}
}
