// Заменитель DevExpress XtraReports (отчеты): только члены, которые вызывает проект.
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
	/// <summary>Отчет: страницы построенного документа и его система печати.</summary>
	public class XtraReport
	{
		public PageList Pages { get; } = new PageList();

		public PrintingSystem PrintingSystem { get; } = new PrintingSystem();
	}
}
