using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DevExpress.Web;
using DevExpress.XtraCharts;

using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    /// <summary>
    /// Класс, представляющий страницу анализа нагрузок
    /// </summary>
    public partial class ContractAnalysis : BasePage
    {
        /// <summary>
        /// Начальная дата анализа
        /// </summary>
        private DateTime startDate = DateTime.Today.AddYears(-1);

        /// <summary>
        /// Конечная дата анализа
        /// </summary>
        private DateTime endDate = DateTime.Today;

        /// <summary>
        /// Идентификатор рассматриваемой точки учета
        /// </summary>
        private int measurePointId;

        /// <summary>
        /// Событие, которое возникает после инициализации страницы
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Параметры, которые передаются в событие</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Only the first request checks that the markup has the controls this page uses. If
            // one is missing, the user is sent to the error page.
            if (!IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, "exportMenu", "chartControl", "navBar")) return;
            }
        }

        /// <summary>
        /// Обработчик события, который возникает при загрузке данной страницы
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Параметры, которые передаются в событие</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The right is checked before the query string is parsed, so an account without it
            // never reaches the measure point lookup.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.AnalyzeConsumption))
            {
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Сравнение нагрузок\", обратитесь к администратору.");
                return;
            }

            ParseInputParams();
        }

        /// <summary>
        /// Обработчик события, который возникает перед отображением страницы
        /// </summary>
        /// <param name="sender">Объект, который вызвал событие</param>
        /// <param name="e">Параметры, которые передаются в событие</param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            MainMaster.RegisterIncludeScript("/Include/ContractAnalysis.js");
            SetEnabledNavBarItems();
        }

        /// <summary>
        /// Производит разбор входных параметров, передаваемых в строке запроса
        /// </summary>
        private void ParseInputParams()
        {
            // A missing ObjectId becomes an empty string, which fails TryParse and redirects to
            // the main page, as a non-numeric value does.
            if (!Int32.TryParse(
                    Server.UrlDecode(
                        Request.QueryString["ObjectId"] ?? ""),
                         out measurePointId
                    )
                )
            {
                Redirect.ToMainPage();
                return;
            }

            // An id that parses but matches no measure point is also sent to the main page.
            MeasurePoint measurePoint = SessionContext.Server.MeasurePoints.GetById(measurePointId);
            if (measurePoint == null)
            {
                Redirect.ToMainPage();
                return;
            }
            SetTitle(measurePoint.FullTitle);
        }

        /// <summary>
        /// Устанавливает заголовок графика
        /// </summary>
        /// <param name="title">Текст заголовка</param>
        private void SetTitle(string title)
        {
            // Word wrap keeps a long full title of the measure point inside the chart width.
            ChartTitle chartTitle = new ChartTitle();
            chartTitle.Text = title;
            chartTitle.Font = new System.Drawing.Font("Arial", 15);
            chartTitle.WordWrap = true;
            chartControl.Titles.Add(chartTitle);
        }

        /// <summary>
        /// Производит необходимые действия с пунктами панели навигации
        /// </summary>
        private void SetEnabledNavBarItems()
        {
            // Only the first navigation group is processed, and items with other names keep their
            // markup state. On this page the report item depends on ViewDocuments.
            foreach (NavBarItem item in navBar.Groups[0].Items)
            {
                switch (item.Name)
                {
                    case "TableItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewData);
                        break;
                    case "GraphItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewData);
                        break;
                    case "LastConsumptionItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewData);
                        break;
                    case "ReportItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewDocuments);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Обработчик нажатия пункта панели навигации.
        /// </summary>
        /// <param name="source">Источник события.</param>
        /// <param name="e">Значение события.</param>
        protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
        {
            throw new Exception(String.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }
    }
}
