using System;
using System.Linq.Expressions;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;

using DevExpress.Web;
using DevExpress.XtraCharts.Web;
using DevExpress.XtraCharts;

using Rallatro.Data;
using Rallatro.Reports;
using Rallatro.Core;
using Rallatro.Administration;
using Rallatro.Localization;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
  /// <summary>
  /// Окно формирования отчетов.
  /// </summary>
  public class ReportWindow : System.Web.UI.UserControl
  {
    protected ASPxPopupControl reportWindow;
    protected ASPxPanel commonPanel;
    protected ASPxPanel reportPanel;
    protected ASPxComboBox reportComboBox;
    protected ASPxDateEdit startDate;
    protected ASPxDateEdit endDate;
    protected ASPxPanel summaryPanel;
    protected ASPxComboBox summaryReportsComboBox;
    protected ASPxPanel dataTypePanel;
    protected ASPxRadioButton monthRadioButton;
    protected ASPxRadioButton dayRadioButton;
    protected ASPxRadioButton hourRadioButton;
    protected ASPxButton cancelButton;
    protected ASPxButton generateButton;

    // Состояние отображения окна
    internal static bool IsShowOnPageLoad
    {
      get
      {
        System.Web.UI.Page page = (System.Web.UI.Page)HttpContext.Current.CurrentHandler;
        // Returns false when the page has no master page; any other master must be a MainMaster,
        // or the cast throws.
        return (page.Master == null) ? false : ((MainMaster)page.Master).reportWindow.reportWindow.ShowOnPageLoad;
      }
    }

    // Инициализация страницы
    protected void Page_Init(object sender, EventArgs e)
    {
      // производим первоначальную инициализацию элементов формы
      if (!IsPostBack)
      {
        // проверка существования всех необходимых контролов
        if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(Page, new string[] { 
                                                             "reportWindow", "commonPanel", "reportPanel", "reportComboBox",
                                                             "startDate", "endDate", "summaryPanel", "summaryReportsComboBox",
                                                             "dataTypePanel", "monthRadioButton", "dayRadioButton", 
                                                             "hourRadioButton", "cancelButton", "generateButton" 
                                                             }))
          return;
      }
    }
          
    // перед открытием страницы
    protected void Page_PreRender(object sender, EventArgs e)
    {
      // если идет запрос на смену страницы, то делать больше ничего не нужно
      if (Client.MainMaster.IsTerminating)
        return;

      // выполняем первоначальную инициализацию параметров
      if (!IsPostBack)
        SetDefaultParams();
      // регистрируем список консолидированных отчетов
      RegisterSummaryReportList();
    }

    /// <summary>
    /// Устанавливает параметры по умолчанию для отображения данных
    /// </summary>
    private void SetDefaultParams()
    {
      // период с начала месяца по текущую дату
      this.startDate.Date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
      // On the first day of the month, both dates are today.
      this.endDate.Date = DateTime.Today;
    }

    /// <summary>
    /// Регистрирует список группирующих отчетов
    /// </summary>
    private void RegisterSummaryReportList()
    {
      // Without a session or the OperativeData right, no SummaryReportList declaration is written
      // to the page.
      if (SessionContext.IsExists && SessionContext.Server.IsPermissionGranted(AccessRight.OperativeData))
      {
        var summaryReportList = SessionContext.Reports.GetReportTemplateList(ReportType.Report, ReportEntity.Node);

        // подготоавливаем список в JSON формат
        string list = String.Empty;
        foreach (var template in summaryReportList)
          list += "{" + String.Format("id:{0},tt:'{1}'", template.Id, HttpUtility.HtmlEncode(template.Title)) + "},";      // в js коде передаем закодированную строку
        // TrimEnd removes the trailing comma. With no templates, the array is declared empty.
        Page.ClientScript.RegisterArrayDeclaration("SummaryReportList", list.TrimEnd(','));
      }
    }

    /// <summary>
    /// Only the order of the dates is checked, so equal start and end dates pass.
    /// </summary>
    private bool ValidateInputData()
    {
      // проверяем правильность введенного периода
      if (this.startDate.Date > this.endDate.Date)
      {
        // Returns false after the error is shown, so callers must stop on false.
        MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.");
        return false;
      }
      return true;
    }
  }
}
