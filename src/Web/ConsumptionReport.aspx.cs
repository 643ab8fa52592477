using System;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница просмотра сформированного отчета.
	/// </summary>
	public partial class ConsumptionReport : BasePage
	{
	}
}
