// Заменитель DevExpress XtraReports (отчеты): только члены, которые вызывает проект.
namespace DevExpress.XtraReports.UI
{
	public class XtraReport
	{
	}
}
