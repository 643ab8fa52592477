// Заменитель DevExpress XtraReports (отчеты): только члены, которые вызывает проект.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
	/// <summary>
	/// Отчет: документ своей системы печати. Страницы строят ссылки (Link) в PrintingSystem отчета;
	/// Pages.AddRange добавляет страницы другого отчета (нумерацию задает PrintingSystem.ContinuousPageNumbering).
	/// </summary>
	public class XtraReport
	{
		public PrintingSystem PrintingSystem { get; } = new PrintingSystem();

		public PageList Pages
		{
			get { return PrintingSystem.Pages; }
		}

		public void ExportToPdf(Stream stream)
		{
			PrintingSystem.ExportToPdf(stream);
		}

		/// <summary>
		/// HTML страниц отчета (UTF-8) для вставки в веб-страницу: каждая страница — div.report_page с колонтитулом,
		/// строками текста и таблиц на своих местах (размеры в пикселях; рамки соседних ячеек совпадают) и номером страницы.
		/// </summary>
		public void ExportToHtml(Stream stream)
		{
			var html = new StringBuilder();
			foreach (var page in Pages)
			{
				var width = (page.Landscape ? Page.A4Height : Page.A4Width) - 2 * PrintingSystem.Margin;
				html.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"report_page\" style=\"width:{0}px;padding:40px {1}px;margin:0 auto 16px;border:1px solid #b8c7d9;background:#fff;\">", width, PrintingSystem.Margin);
				if (page.HeaderFooter != null && page.HeaderFooter.Header.Content.Count > 0)
					html.Append("<div style=\"color:#696969;border-bottom:1px solid #808080;margin-bottom:6px;\">").Append(Encode(string.Join("    ", page.HeaderFooter.Header.Content))).Append("</div>");
				foreach (var row in page.Rows.Where(row => !row.OnlyWithoutPictures))
				{
					html.AppendFormat(CultureInfo.InvariantCulture, "<div style=\"position:relative;height:{0}px;\">", row.Height);
					foreach (var cell in row.Cells)
						html.AppendFormat(CultureInfo.InvariantCulture,
							"<div style=\"position:absolute;top:0;left:{0}px;width:{1}px;height:{2}px;box-sizing:border-box;padding:2px 3px;overflow:hidden;font-size:{3}px;color:#{4:X2}{5:X2}{6:X2};{7}{8}\">{9}</div>",
							cell.X, cell.Width + (cell.Border ? 1 : 0), row.Height + (cell.Border ? 1 : 0), cell.FontSize, cell.Color.R, cell.Color.G, cell.Color.B,
							cell.Bold ? "font-weight:bold;" : "", cell.Border ? "border:1px solid #808080;" : "", Encode(cell.Text));
					html.Append("</div>");
				}
				int number, count;
				PrintingSystem.GetPageNumber(page, out number, out count);
				html.AppendFormat("<div class=\"report_page_number\" style=\"text-align:center;color:#696969;margin-top:12px;\">Страница {0} из {1}</div></div>", number, count);
			}
			var bytes = Encoding.UTF8.GetBytes(html.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}

		private static string Encode(string text)
		{
			return WebUtility.HtmlEncode(text).Replace("\r", "").Replace("\n", "<br>");
		}
	}
}
