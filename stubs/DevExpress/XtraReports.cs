// Заменитель DevExpress XtraReports (отчеты): только члены, которые вызывает проект.
using System.IO;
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
	}
}
