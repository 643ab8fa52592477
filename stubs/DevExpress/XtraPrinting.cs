// Заменитель DevExpress.XtraPrinting и DevExpress.XtraPrintingLinks: документ для печати и экспорта (ссылки, графика «кирпичей»).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace DevExpress.XtraPrinting
{
	/// <summary>
	/// Система печати: документ, который строят ссылки (Link), и его экспорт в файлы.
	/// Экспорт еще не сделан.
	/// </summary>
	public class PrintingSystem : IDisposable
	{
		public BrickGraphics Graph { get; } = new BrickGraphics();

		/// <summary>Сквозная нумерация страниц объединенного документа.</summary>
		public bool ContinuousPageNumbering { get; set; }

		/// <summary>Колонтитулы документа (задает CompositeLink).</summary>
		internal PageHeaderFooter PageHeaderFooter { get; set; }

		/// <summary>Альбомная ориентация документа (задает CompositeLink).</summary>
		internal bool Landscape { get; set; }

		public void ExportToPdf(Stream stream)
		{
			throw new NotImplementedException("PrintingSystem.ExportToPdf: экспорт в PDF еще не сделан.");
		}

		public void ExportToXls(Stream stream)
		{
			throw new NotImplementedException("PrintingSystem.ExportToXls: экспорт в XLS еще не сделан.");
		}

		public void ExportToXlsx(Stream stream)
		{
			throw new NotImplementedException("PrintingSystem.ExportToXlsx: экспорт в XLSX еще не сделан.");
		}

		public void ExportToRtf(Stream stream)
		{
			throw new NotImplementedException("PrintingSystem.ExportToRtf: экспорт в RTF еще не сделан.");
		}

		public void Dispose()
		{
			Graph.Clear();
		}
	}

	/// <summary>Страница документа.</summary>
	public class Page
	{
	}

	/// <summary>Страницы документа.</summary>
	public class PageList : List<Page>
	{
	}

	/// <summary>
	/// Графика документа: записывает «кирпичи» (текст в прямоугольнике, пустые места) по областям документа.
	/// </summary>
	public class BrickGraphics
	{
		internal BrickGraphics() { }

		/// <summary>Записанные кирпичи по порядку.</summary>
		internal List<Brick> Bricks { get; } = new List<Brick>();

		/// <summary>Номер текущей области (каждая ссылка начинает новую).</summary>
		internal int Area { get; private set; }

		public Font Font { get; set; }

		public Color ForeColor { get; set; } = Color.Black;

		public BrickStringFormat StringFormat { get; set; } = new BrickStringFormat(0);

		/// <summary>Раздел документа, в который идут следующие кирпичи.</summary>
		public BrickModifier Modifier { get; set; } = BrickModifier.Detail;

		public void DrawString(string text, Color foreColor, RectangleF rect, BorderSide sides)
		{
			Bricks.Add(new Brick(Area, Modifier, rect, text, Font, foreColor, StringFormat, sides));
		}

		public void DrawEmptyBrick(RectangleF rect)
		{
			Bricks.Add(new Brick(Area, Modifier, rect, null, null, ForeColor, StringFormat, BorderSide.None));
		}

		internal void BeginArea()
		{
			Area++;
			Modifier = BrickModifier.Detail;
		}

		internal void Clear()
		{
			Bricks.Clear();
			Area = 0;
		}
	}

	/// <summary>Записанный кирпич документа.</summary>
	internal class Brick
	{
		internal Brick(int area, BrickModifier modifier, RectangleF rect, string text, Font font, Color foreColor, BrickStringFormat format, BorderSide sides)
		{
			Area = area;
			Modifier = modifier;
			Rect = rect;
			Text = text;
			Font = font;
			ForeColor = foreColor;
			Format = format;
			Sides = sides;
		}

		internal int Area { get; }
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
		None = 0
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

	/// <summary>Верхний колонтитул: строки текста.</summary>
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

		/// <summary>Добавляет область ссылки в документ системы печати.</summary>
		public virtual void CreateDocument(PrintingSystem ps)
		{
			PrintingSystem = ps;
			ps.Graph.BeginArea();
			CreateDetail(ps.Graph);
			ps.Graph.Modifier = BrickModifier.DetailFooter;
			CreateDetailFooter(ps.Graph);
		}

		protected virtual void CreateDetail(BrickGraphics graph)
		{
			OnCreateDetailArea(new CreateAreaEventArgs(graph));
		}

		protected virtual void CreateDetailFooter(BrickGraphics graph)
		{
		}
	}

	/// <summary>Ссылка на печатаемый компонент (таблицу через ее экспортер, диаграмму).</summary>
	public class PrintableComponentLink : Link
	{
		public PrintableComponentLink(PrintingSystem ps) : base(ps) { }

		public object Component { get; set; }

		protected override void CreateDetail(BrickGraphics graph)
		{
			throw new NotImplementedException("PrintableComponentLink: печать компонента " + Component?.GetType().Name + " еще не сделана.");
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

		/// <summary>Строит документ в своей системе печати заново.</summary>
		public void CreateDocument()
		{
			PrintingSystem.Graph.Clear();
			CreateDocument(PrintingSystem);
		}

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
