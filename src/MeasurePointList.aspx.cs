/*
 * Lists measure points in a grid, optionally narrowed to one node group, and passes the user's
 * access rights to client script. Page_LoadComplete fills the group combo on the first request and
 * rebinds the grid on every request. Page_PreRender then publishes permission flags for the
 * navigation and popup menu items and selects the first row on the first request. Grid events draw
 * per-row images and colours, sort strings with SortUtils, relabel header filter values and
 * compute meter columns from the bound MeasurePoint array. Item clicks are not processed on the
 * server.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web;
using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Utils;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница со списком точек учета, отображаемых в Web Gate.
	/// </summary>
	public partial class MeasurePointList : BasePage
	{
		/// <summary>
		/// Обработка события инициализации страницы.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			// Checks the listed controls only on the first request; a failed check redirects to
			// the error page.
			if (!IsPostBack)
			{
				string[] controlsToCheck =
				{
					"popupMenu",
					"toolbox",
					"nodeGroupList",
					"measurePointGrid",
					"navBar"
				};

				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, controlsToCheck))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Обработка события загрузки страницы.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Обработка события после загрузки страницы.
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			// Groups are loaded only on the first request; later requests read the combo's current
			// Value.
			if (!IsPostBack)
			{
				FillNodeGroupList();
			}

			// With no selected group, all measure points are listed. Otherwise Value is unboxed as
			// int and passed to GetListByNodeGroup. MeasurePointType.None is passed in both cases.
			if (nodeGroupList.Value == null)
			{
				measurePointGrid.DataSource = SessionContext.Server.MeasurePoints.GetList(MeasurePointType.None, MeasurePointInfoFlags.Equipment | MeasurePointInfoFlags.PollSettings);
			}
			else
			{
				measurePointGrid.DataSource = SessionContext.Server.MeasurePoints.GetListByNodeGroup((int)nodeGroupList.Value, MeasurePointType.None, MeasurePointInfoFlags.Equipment | MeasurePointInfoFlags.PollSettings);
			}

			// Rebinding on every request, postbacks included, keeps DataSource set for
			// measurePointGrid_CustomUnboundColumnData, which casts it to MeasurePoint[].
			measurePointGrid.DataBind();
		}

		/// <summary>
		/// Обработка события перед отправкой страницы клиенту.
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			// Registered during PreRender on every request, postbacks included.
			MainMaster.RegisterIncludeScript("/Include/MeasurePointList.js");

			SetEnabledNavBarItems();
			SetEnabledPopupMenuItems();

			// Row 0 is selected only on the first request and only when at least one row is
			// visible; later requests leave the selection alone.
			if (!IsPostBack)
			{
				if (measurePointGrid.VisibleRowCount > 0)
				{
					measurePointGrid.Selection.SelectRow(0);
				}
			}
		}

		/// <summary>
		/// Заполняет список групп объектов учета.
		/// </summary>
		private void FillNodeGroupList()
		{
			nodeGroupList.DataSource = SessionContext.Server.NodeGroups.GetList();
			nodeGroupList.DataBind();
		}

		/// <summary>
		/// Установка доступности пунктов панели навигации.
		/// </summary>
		private void SetEnabledNavBarItems()
		{
			// Only the items of the first group are examined. Each recognised name adds one
			// boolean client property named cp, then the name without Item, then Permission. The
			// table, graph, electric power and last consumption items share the CurrentDataWindow
			// right, and the report and summary consumption items share ReportWindow. Unrecognised
			// names add nothing.
			foreach (NavBarItem item in navBar.Groups[0].Items)
			{
				switch (item.Name)
				{
					case "TableItem":
						navBar.JSProperties.Add("cpTablePermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "GraphItem":
						navBar.JSProperties.Add("cpGraphPermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "ElectricPowerItem":
						navBar.JSProperties.Add("cpElectricPowerPermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "LastConsumptionItem":
						navBar.JSProperties.Add("cpLastConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "ReportItem":
						navBar.JSProperties.Add("cpReportPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ReportWindow));
						break;
					case "SummaryConsumptionItem":
						navBar.JSProperties.Add("cpSummaryConsumptionPermission",
												SessionContext.Server.IsPermissionGranted(AccessRight.ReportWindow));
						break;
					case "TemperatureChartItem":
						navBar.JSProperties.Add("cpTemperatureChartPermission", SessionContext.Server.IsPermissionGranted(AccessRight.HeatingSeasonWindow));
						break;
					case "ContractAnalysisItem":
						navBar.JSProperties.Add("cpContractAnalysisPermission",
												SessionContext.Server.IsPermissionGranted(AccessRight.ContractAnalysisWindow));
						break;
					case "DeviceEventsItem":
						navBar.JSProperties.Add("cpDeviceEventsPermission", SessionContext.Server.IsPermissionGranted(AccessRight.EventTableWindow));
						break;
				}
			}
		}

		/// <summary>
		/// Установка доступности пунктов панели меню.
		/// </summary>
		private void SetEnabledPopupMenuItems()
		{
			// Same name-to-right mapping as SetEnabledNavBarItems, applied to the popup menu's
			// items so that each control carries its own copy of the flags.
			foreach (DevExpress.Web.MenuItem item in popupMenu.Items)
			{
				switch (item.Name)
				{
					case "TableItem":
						popupMenu.JSProperties.Add("cpTablePermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "GraphItem":
						popupMenu.JSProperties.Add("cpGraphPermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "ElectricPowerItem":
						popupMenu.JSProperties.Add("cpElectricPowerPermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "LastConsumptionItem":
						popupMenu.JSProperties.Add("cpLastConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.CurrentDataWindow));
						break;
					case "ReportItem":
						popupMenu.JSProperties.Add("cpReportPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ReportWindow));
						break;
					case "SummaryConsumptionItem":
						popupMenu.JSProperties.Add("cpSummaryConsumptionPermission",
												   SessionContext.Server.IsPermissionGranted(AccessRight.ReportWindow));
						break;
					case "TemperatureChartItem":
						popupMenu.JSProperties.Add("cpTemperatureChartPermission", SessionContext.Server.IsPermissionGranted(AccessRight.HeatingSeasonWindow));
						break;
					case "ContractAnalysisItem":
						popupMenu.JSProperties.Add("cpContractAnalysisPermission",
												   SessionContext.Server.IsPermissionGranted(AccessRight.ContractAnalysisWindow));
						break;
					case "DeviceEventsItem":
						popupMenu.JSProperties.Add("cpDeviceEventsPermission", SessionContext.Server.IsPermissionGranted(AccessRight.EventTableWindow));
						break;
				}
			}
		}

		/// <summary>
		/// Обработка события создания строки таблицы.
		/// </summary>
		protected void measurePointsGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
		{
			// Skipped while the master page is terminating, for rows that are not data rows and
			// for rows with a negative visible index.
			if (MainMaster.IsTerminating)
				return;
			if (e.RowType != GridViewRowType.Data)
				return;

			if (e.VisibleIndex < 0)
				return;

			// Each value is read from the row and converted to its enum; the AutoPoll.CommLinkType
			// path reads a nested property.
			SetCellImageForSystemType(e.VisibleIndex, (SystemType)e.GetValue("SystemType"));
			SetCellImageForMeasurePointState(e.VisibleIndex, (MeasurePointState)e.GetValue("State"));
			SetCellImageForCommLinkType(e.VisibleIndex, (Poll.CommunicationLink)e.GetValue("AutoPoll.CommLinkType"));
		}

		/// <summary>
		/// Устанавливает изображение ячейки для типа объекта ТУ.
		/// </summary>
		private void SetCellImageForSystemType(int visibleIndex, SystemType systemType)
		{
			var imageUrl = Images.GetImageUrlForSystemType(systemType);
			SetCellImage(visibleIndex, "SystemTypeIDImage", imageUrl, systemType.GetDescription());
		}

		/// <summary>
		/// Устанавливает изображение ячейки для состояния ТУ.
		/// </summary>
		private void SetCellImageForMeasurePointState(int visibleIndex, MeasurePointState measurePointState)
		{
			var imageUrl = Images.GetImageUrlForMeasurePointState(measurePointState);
			SetCellImage(visibleIndex, "MeasurePointStateImage", imageUrl, "Состояние системы - " + measurePointState.GetDescription());
		}

		/// <summary>
		/// Устанавливает изображение ячейки для типа канала связи.
		/// </summary>
		private void SetCellImageForCommLinkType(int visibleIndex, Poll.CommunicationLink commLinkType)
		{
			var imageUrl = Images.GetImageUrlForCommLinkType(commLinkType);
			SetCellImage(visibleIndex, "CommLinkTypeImage", imageUrl, commLinkType.GetDescription());
		}

		/// <summary>
		/// Устанавливает изображение ячейки.
		/// </summary>
		private void SetCellImage(int visibleIndex, string controlId, string imageUrl, string alternateText)
		{
			// Locates the image in the row's cell templates by control Id.
			var image = measurePointGrid.FindRowCellTemplateControl(visibleIndex, null, controlId) as ASPxImage;
			// An empty URL hides the image and adds a non-breaking space to its parent so the cell
			// still has content; otherwise the URL, tooltip and alternate text are set together.
			if (imageUrl.Length > 0)
			{
				image.ImageUrl = imageUrl;
				image.ToolTip = alternateText;
				image.AlternateText = alternateText;
				image.Visible = true;
			}
			else
			{
				image.Visible = false;
				var spacer = new Literal { Text = "&nbsp;" };
				image.Parent.Controls.Add(spacer);
			}
		}

		/// <summary>
		/// Обработка события пользовательского обратного вызова ASPxGridView.
		/// </summary>
		protected void measurePointGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;
			// Any custom callback returns the grid to its first page; the callback argument is not
			// read.
			measurePointGrid.PageIndex = 0;
		}

		/// <summary>
		/// Обработка события щелчка по пункту панели навигации.
		/// </summary>
		protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
		{
			// Throws for every item, with the item name in the message; no click is handled on the
			// server.
			throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
		}

		/// <summary>
		/// Обработка события щелчка по пункту всплывающего меню.
		/// </summary>
		protected void popupMenu_ItemClick(object source, MenuItemEventArgs e)
		{
			throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
		}

		/// <summary>
		/// Обработка события подготовки строки таблицы.
		/// </summary>
		protected void measurePointGrid_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;
			if (e.RowType != GridViewRowType.Data)
				return;

			// The row background comes from ColorPallete and depends on the row's State value.
			e.Row.BackColor = ColorPallete.GetColorForMeasurePointState((MeasurePointState)e.GetValue("State"));
		}

		protected void measurePointGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
		{
			// The natural comparison is used, and Handled is set, only when both values are
			// strings; for other types Handled stays false and the grid sorts them itself.
			if (e.Value1 is string && e.Value2 is string)
			{
				e.Result = SortUtils.NaturalCompareStrings((string)e.Value1, (string)e.Value2);
				e.Handled = true;
			}
		}

		//если мы биндимся непосредственно к элементу перечисления - IIS начинает ругаться,
		//поэтому будем бинтдиться к соотвествующим строковым константам,
		//а текст внутри колончки отображать такой же как названия перечислений
		protected void measurePointGrid_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
		{
			// Filter values hold enum member names as strings; each non-empty value is parsed back
			// to its enum and shown with that enum's description. SystemType is matched by
			// FieldName, the other two columns by Name.
			if (e.Column.FieldName == "SystemType")
			{
				foreach (FilterValue value in e.Values)
				{
					if (!value.IsEmpty)
						value.DisplayText = ((SystemType)Enum.Parse(typeof(SystemType), value.Value)).GetDescription();
				}
			}

			if (e.Column.Name == "State")
			{
				foreach (FilterValue value in e.Values)
				{
					if (!value.IsEmpty)
						value.DisplayText = ((MeasurePointState)Enum.Parse(typeof(MeasurePointState), value.Value)).GetDescription();
				}
			}

			if (e.Column.Name == "CommLinkType")
			{
				foreach (FilterValue value in e.Values)
				{
					if (!value.IsEmpty)
						value.DisplayText = ((Poll.CommunicationLink)Enum.Parse(typeof(Poll.CommunicationLink), value.Value)).GetDescription();
				}
			}
		}

		protected void measurePointGrid_CustomUnboundColumnData(object sender, ASPxGridViewColumnDataEventArgs e)
		{
			// ListSourceRowIndex indexes the MeasurePoint array bound in Page_LoadComplete;
			// negative indexes and set-data requests are ignored.
			if (e.IsGetData && e.ListSourceRowIndex >= 0)
			{
				var mp = ((MeasurePoint[])measurePointGrid.DataSource)[e.ListSourceRowIndex];

				// The counter takes precedence over the device: a point with both shows the
				// counter's serial number, and a point with neither gets null.
				if (e.Column.FieldName == "MeterSerialNumber")
				{
					if (mp.Counter != null)
						e.Value = mp.Counter.SerialNumber;
					else if (mp.Device != null)
						e.Value = mp.Device.SerialNumber;
					else e.Value = null;
				}

				// The type column follows the same order: counter model title, then device type
				// title, then null.
				if (e.Column.FieldName == "MeterDeviceType")
				{
					if (mp.Counter != null)
						e.Value = mp.Counter.Model.Title;
					else if (mp.Device != null)
						e.Value = mp.Device.DeviceType.Title;
					else
						e.Value = null;
				}
			}
		}
	}
}
