// Заменитель DevExpress.XtraPrinting и DevExpress.XtraPrintingLinks: документ для печати и экспорта (ссылки, графика «кирпичей»).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using DevExpress.Export;

namespace DevExpress.XtraPrinting
{
	/// <summary>
	/// Система печати: документ, который строят ссылки (Link), — страницы из строк текста, таблиц и рисунков,
	/// и его экспорт в файлы PDF, XLS, XLSX, RTF. Размеры в документе — в пикселях (1/96 дюйма), страница A4.
	/// </summary>
	public class PrintingSystem : IDisposable
	{
		internal const float Margin = 60, HeaderHeight = 30, FooterHeight = 24;

		private float pageUsed;

		public BrickGraphics Graph { get; } = new BrickGraphics();

		/// <summary>Сквозная нумерация страниц объединенного документа (иначе каждая страница сохраняет номер в своем отчете).</summary>
		public bool ContinuousPageNumbering { get; set; }

		/// <summary>Страницы построенного документа.</summary>
		internal PageList Pages { get; } = new PageList();

		/// <summary>Колонтитулы документа (задает CompositeLink).</summary>
		internal PageHeaderFooter PageHeaderFooter { get; set; }

		/// <summary>Альбомная ориентация документа (задает CompositeLink).</summary>
		internal bool Landscape { get; set; }

		/// <summary>Ширина области содержимого страницы.</summary>
		internal float ContentWidth
		{
			get { return (Landscape ? Page.A4Height : Page.A4Width) - 2 * Margin; }
		}

		internal float ContentHeight
		{
			get { return (Landscape ? Page.A4Width : Page.A4Height) - 2 * Margin - HeaderHeight - FooterHeight; }
		}

		public void ExportToPdf(Stream stream)
		{
			DocumentWriter.WritePdf(this, stream);
		}

		public void ExportToXls(Stream stream)
		{
			DocumentWriter.WriteXls(this, stream, false);
		}

		public void ExportToXlsx(Stream stream)
		{
			DocumentWriter.WriteXls(this, stream, true);
		}

		public void ExportToRtf(Stream stream)
		{
			DocumentWriter.WriteRtf(this, stream);
		}

		/// <summary>Номер страницы и число страниц для колонтитула.</summary>
		internal void GetPageNumber(Page page, out int number, out int count)
		{
			var pages = ContinuousPageNumbering ? Pages : page.Owner.Pages;
			number = pages.IndexOf(page) + 1;
			count = pages.Count;
		}

		/// <summary>Начинает документ заново.</summary>
		internal void Clear()
		{
			Graph.Clear();
			Pages.Clear();
			pageUsed = 0;
		}

		/// <summary>Добавляет строку документа, начиная новую страницу, если строка не помещается на текущей.</summary>
		internal void AddRow(DocumentRow row)
		{
			var height = row.OnlyWithoutPictures ? 0 : row.Height;
			if (Pages.Count == 0 || Pages[Pages.Count - 1].Owner != this || pageUsed > 0 && pageUsed + height > ContentHeight)
			{
				Pages.Add(new Page(this, Landscape, PageHeaderFooter));
				pageUsed = 0;
			}
			Pages[Pages.Count - 1].Rows.Add(row);
			pageUsed += height;
		}

		/// <summary>Переводит записанные кирпичи области в строки документа: кирпичи с одним верхним краем — одна строка.</summary>
		internal void EndArea()
		{
			foreach (var part in Graph.Bricks.GroupBy(brick => brick.Modifier).OrderBy(group => group.Key))
			{
				var rows = part.GroupBy(brick => brick.Rect.Y).OrderBy(group => group.Key).ToList();
				for (var i = 0; i < rows.Count; i++)
				{
					var row = new DocumentRow();
					var column = 0;
					foreach (var brick in rows[i].OrderBy(brick => brick.Rect.X))
					{
						if (brick.Text != null)
						{
							row.Cells.Add(new DocumentCell(brick.Text, null, column++, brick.Rect.X, brick.Rect.Width)
							{
								FontSize = brick.Font != null ? brick.Font.SizeInPoints * 96 / 72 : 13,
								Bold = brick.Font != null && brick.Font.Bold,
								Color = brick.ForeColor,
								Border = brick.Sides != BorderSide.None,
								NoWrap = (brick.Format.FormatFlags & StringFormatFlags.NoWrap) != 0
							});
						}
						row.Height = Math.Max(row.Height, brick.Rect.Height);
					}
					if (i + 1 < rows.Count)
						row.Height = Math.Max(row.Height, rows[i + 1].Key - rows[i].Key);
					row.FitText();
					AddRow(row);
				}
			}
			Graph.Bricks.Clear();
		}

		public void Dispose()
		{
			Clear();
		}
	}

	/// <summary>Страница документа: строки сверху вниз.</summary>
	public class Page
	{
		internal const float A4Width = 794, A4Height = 1123;

		internal Page(PrintingSystem owner, bool landscape, PageHeaderFooter headerFooter)
		{
			Owner = owner;
			Landscape = landscape;
			HeaderFooter = headerFooter;
		}

		/// <summary>Система печати, построившая страницу (по ней — номер страницы при несквозной нумерации).</summary>
		internal PrintingSystem Owner { get; }

		internal bool Landscape { get; }

		internal PageHeaderFooter HeaderFooter { get; }

		internal List<DocumentRow> Rows { get; } = new List<DocumentRow>();
	}

	/// <summary>Страницы документа.</summary>
	public class PageList : List<Page>
	{
	}

	/// <summary>
	/// Строка документа: ячейки текста (строка текста или строка таблицы) либо рисунок (диаграмма).
	/// Строки с OnlyWithoutPictures выводят форматы, в которых нет рисунков (таблица данных рисунка).
	/// </summary>
	internal class DocumentRow
	{
		internal float Height { get; set; }

		internal List<DocumentCell> Cells { get; } = new List<DocumentCell>();

		internal bool IsTable { get; set; }

		internal bool OnlyWithoutPictures { get; set; }

		/// <summary>Рисунок: фигуры в своих координатах и его размер на странице.</summary>
		internal DevExpress.XtraCharts.ChartDrawing Drawing { get; set; }

		/// <summary>Увеличивает высоту строки так, чтобы поместился перенесенный по словам текст.</summary>
		internal void FitText()
		{
			foreach (var cell in Cells)
				Height = Math.Max(Height, (cell.NoWrap ? 1 : TextLines(cell.Text, cell.Width - 4, cell.FontSize)) * cell.FontSize * 1.25f + (IsTable ? 6 : 0));
		}

		/// <summary>Примерное число строк текста, перенесенного по словам в заданную ширину.</summary>
		internal static int TextLines(string text, float width, float fontSize)
		{
			var perLine = Math.Max(1, (int)(width / (fontSize * 0.65f)));
			var lines = 0;
			foreach (var paragraph in (text ?? "").Split('\n'))
			{
				var length = 0;
				lines++;
				foreach (var word in paragraph.Split(' '))
				{
					if (length > 0 && length + 1 + word.Length > perLine)
					{
						lines++;
						length = 0;
					}
					length += (length > 0 ? 1 : 0) + word.Length;
					for (; length > perLine; length -= perLine)
						lines++;
				}
			}
			return lines;
		}
	}

	/// <summary>Ячейка строки документа: текст (и значение для таблиц), место по горизонтали, шрифт, рамка.</summary>
	internal class DocumentCell
	{
		internal DocumentCell(string text, object value, int column, float x, float width)
		{
			Text = text ?? "";
			Value = value;
			Column = column;
			X = x;
			Width = width;
		}

		internal string Text { get; }

		/// <summary>Значение (число, дата) для таблиц; null — выводится текст.</summary>
		internal object Value { get; }

		/// <summary>Номер колонки (для таблиц); ColumnSpan — число объединенных колонок.</summary>
		internal int Column { get; }

		internal int ColumnSpan { get; set; } = 1;

		internal float X { get; }

		internal float Width { get; set; }

		/// <summary>Размер шрифта в пикселях.</summary>
		internal float FontSize { get; set; } = 13;

		internal bool Bold { get; set; }

		internal Color Color { get; set; } = Color.Black;

		internal bool Border { get; set; }

		internal bool NoWrap { get; set; }

		internal StringAlignment Alignment { get; set; } = StringAlignment.Near;

		/// <summary>Формат значения для электронных таблиц ("" — общий).</summary>
		internal string Format { get; set; } = "";
	}

	/// <summary>Источник строк документа: печатаемый компонент (таблица через экспортер, диаграмма).</summary>
	internal interface IDocumentSource
	{
		IEnumerable<DocumentRow> CreateRows(PrintingSystem ps);
	}

	/// <summary>
	/// Графика документа: записывает «кирпичи» (текст в прямоугольнике, пустые места) текущей области документа.
	/// </summary>
	public class BrickGraphics
	{
		internal BrickGraphics() { }

		/// <summary>Записанные кирпичи по порядку.</summary>
		internal List<Brick> Bricks { get; } = new List<Brick>();

		public Font Font { get; set; }

		public Color ForeColor { get; set; } = Color.Black;

		public BrickStringFormat StringFormat { get; set; } = new BrickStringFormat(0);

		/// <summary>Раздел документа, в который идут следующие кирпичи.</summary>
		public BrickModifier Modifier { get; set; } = BrickModifier.Detail;

		public void DrawString(string text, Color foreColor, RectangleF rect, BorderSide sides)
		{
			Bricks.Add(new Brick(Modifier, rect, text ?? "", Font, foreColor, StringFormat, sides));
		}

		public void DrawEmptyBrick(RectangleF rect)
		{
			Bricks.Add(new Brick(Modifier, rect, null, null, ForeColor, StringFormat, BorderSide.None));
		}

		internal void BeginArea()
		{
			Bricks.Clear();
			Modifier = BrickModifier.Detail;
		}

		internal void Clear()
		{
			Bricks.Clear();
		}
	}

	/// <summary>Записанный кирпич документа; Text = null — пустое место.</summary>
	internal class Brick
	{
		internal Brick(BrickModifier modifier, RectangleF rect, string text, Font font, Color foreColor, BrickStringFormat format, BorderSide sides)
		{
			Modifier = modifier;
			Rect = rect;
			Text = text;
			Font = font;
			ForeColor = foreColor;
			Format = format;
			Sides = sides;
		}

		internal BrickModifier Modifier { get; }
		internal RectangleF Rect { get; }
		internal string Text { get; }
		internal Font Font { get; }
		internal Color ForeColor { get; }
		internal BrickStringFormat Format { get; }
		internal BorderSide Sides { get; }
	}

	/// <summary>Формат текста кирпича.</summary>
	public class BrickStringFormat
	{
		public BrickStringFormat(StringFormatFlags options)
		{
			FormatFlags = options;
		}

		internal StringFormatFlags FormatFlags { get; }

		internal StringAlignment LineAlignment { get; private set; } = StringAlignment.Near;

		/// <summary>Копия формата с другим вертикальным выравниванием.</summary>
		public BrickStringFormat ChangeLineAlignment(StringAlignment lineAlignment)
		{
			return new BrickStringFormat(FormatFlags) { LineAlignment = lineAlignment };
		}
	}

	/// <summary>Стороны рамки кирпича.</summary>
	[Flags]
	public enum BorderSide
	{
		None = 0,
		All = 15
	}

	/// <summary>Раздел документа.</summary>
	public enum BrickModifier
	{
		Detail,
		DetailFooter
	}

	/// <summary>Колонтитулы страницы.</summary>
	public class PageHeaderFooter
	{
		public PageHeaderArea Header { get; } = new PageHeaderArea();
	}

	/// <summary>Верхний колонтитул: части текста (слева, по центру, справа).</summary>
	public class PageHeaderArea
	{
		internal PageHeaderArea() { }

		public List<string> Content { get; } = new List<string>();
	}

	public delegate void CreateAreaEventHandler(object sender, CreateAreaEventArgs e);

	/// <summary>Данные события создания области документа.</summary>
	public class CreateAreaEventArgs : EventArgs
	{
		internal CreateAreaEventArgs(BrickGraphics graph)
		{
			Graph = graph;
		}

		public BrickGraphics Graph { get; }
	}

	/// <summary>
	/// Ссылка: строит свою область документа — раздел Detail (по умолчанию событием CreateDetailArea),
	/// затем раздел DetailFooter.
	/// </summary>
	public class Link : Component
	{
		public Link() { }

		public Link(IContainer container)
		{
			container.Add(this);
		}

		public Link(PrintingSystem ps)
		{
			PrintingSystem = ps;
		}

		public PrintingSystem PrintingSystem { get; set; }

		public event CreateAreaEventHandler CreateDetailArea;

		protected virtual void OnCreateDetailArea(CreateAreaEventArgs e)
		{
			CreateDetailArea?.Invoke(this, e);
		}

		/// <summary>Строит документ своей системы печати заново.</summary>
		public void CreateDocument()
		{
			PrintingSystem.Clear();
			CreateDocument(PrintingSystem);
		}

		/// <summary>Добавляет область ссылки в документ системы печати.</summary>
		public virtual void CreateDocument(PrintingSystem ps)
		{
			PrintingSystem = ps;
			ps.Graph.BeginArea();
			CreateDetail(ps.Graph);
			ps.Graph.Modifier = BrickModifier.DetailFooter;
			CreateDetailFooter(ps.Graph);
			ps.EndArea();
		}

		protected virtual void CreateDetail(BrickGraphics graph)
		{
			OnCreateDetailArea(new CreateAreaEventArgs(graph));
		}

		protected virtual void CreateDetailFooter(BrickGraphics graph)
		{
		}
	}

	/// <summary>Ссылка на печатаемый компонент: таблицу (через ее экспортер) или диаграмму.</summary>
	public class PrintableComponentLink : Link
	{
		public PrintableComponentLink(PrintingSystem ps) : base(ps) { }

		public object Component { get; set; }

		protected override void CreateDetail(BrickGraphics graph)
		{
			var source = Component as IDocumentSource;
			if (source == null)
				throw new NotSupportedException("PrintableComponentLink: компонент " + Component?.GetType().Name + " не печатается.");
			foreach (var row in source.CreateRows(PrintingSystem))
				PrintingSystem.AddRow(row);
		}
	}

	/// <summary>Ссылки составного документа.</summary>
	public class LinkCollection : Collection<Link>
	{
		internal LinkCollection() { }

		public void AddRange(object[] items)
		{
			foreach (var item in items)
				Add((Link)item);
		}
	}
}

namespace DevExpress.XtraPrintingLinks
{
	using DevExpress.XtraPrinting;

	/// <summary>Составная ссылка: документ из областей вложенных ссылок по порядку.</summary>
	public class CompositeLink : Link
	{
		public CompositeLink(PrintingSystem ps) : base(ps) { }

		public LinkCollection Links { get; } = new LinkCollection();

		public PageHeaderFooter PageHeaderFooter { get; set; }

		/// <summary>Альбомная ориентация страниц.</summary>
		public bool Landscape { get; set; }

		public override void CreateDocument(PrintingSystem ps)
		{
			PrintingSystem = ps;
			ps.PageHeaderFooter = PageHeaderFooter;
			ps.Landscape = Landscape;
			foreach (var link in Links)
				link.CreateDocument(ps);
		}
	}
}
