// Заменитель службы отчетов об ошибках разработчика ЛЭРС УЧЕТ (Rallatro.Debugging): служба недоступна, поэтому
// отчет не отправляется, а сохраняется файлом в папке RALLATRO/BugReports общих данных приложений.
using System;
using System.IO;
using System.Text;

namespace Rallatro.Debugging
{
	public static class BugReportService
	{
		/// <summary>Папка, в которой сохраняются отчеты.</summary>
		public static string ReportFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "BugReports"); }
		}

		/// <summary>Отправляет отчет об ошибке разработчику.</summary>
		public static void Send(string subject, string report)
		{
			Directory.CreateDirectory(ReportFolder);
			string name = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
			File.WriteAllText(Path.Combine(ReportFolder, name), subject + "\r\n\r\n" + report, Encoding.UTF8);
		}
	}
}
