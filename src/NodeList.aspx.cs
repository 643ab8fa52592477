/*
 * Lists accounting objects (nodes) in a master grid, filtered by the group chosen in a combo box,
 * with an expandable detail grid of measure points under each node. Page_LoadComplete fills the
 * group list on the first request and rebinds the node grid on every request. Page_PreRender then
 * publishes per-item permission flags to the navigation bar and popup menu, and selects the first
 * row on the first load. Row events put per-system icons into node rows and system, state and link
 * icons into detail rows, all through the SetCellImage overloads. Each detail grid loads its own
 * data on init from its master row key.
 */
using System;
using DevExpress.Web;
using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Poll;
using Rallatro.Utils;
using Rallatro.Web.Client;
using Rallatro.Web.Data;
using Rallatro.Web.Filter;
using Rallatro.Web.Session;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница списка объектов учета
	/// </summary>
	public class NodeList : BasePage
	{
		protected ASPxPopupMenu popupMenu;
		protected ASPxNavBar navBar;
		protected System.Web.UI.UserControl customLeftColumn;
		protected ASPxPanel toolbox;
		protected ASPxComboBox nodeGroupList;
		protected ASPxGridView nodeGrid;

		#region Обработчики событий страницы

		/// <summary>
		/// Обработчик события "Инициализация страницы"
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			// As on the node card, the control check runs on the first request only; a failed
			// check stops the handler.
			if (!IsPostBack)
			{
				// Проверить наличие обязательных элементов страницы
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this,
					"popupMenu", "toolbox", "nodeGroupList", "nodeGrid", "navBar"))
					return;
			}
		}

		/// <summary>
		/// Обработчик события "Загрузка страницы"
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Обработчик события "Завершение загрузки страницы"
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			// The group list is bound only on the first request. On postbacks the combo is not
			// rebound, and the value it holds filters the node list.
			if (!IsPostBack)
				FillNodeGroupList();
			// Заполнить список объектов учета
			nodeGrid.DataSource = SessionContext.Server.Nodes.GetList((int?)nodeGroupList.Value, NodeInfoFlags.MeasurePointsInfo);
			// The grid is rebound on every request, so the detail, sort and filter handlers below
			// always work against freshly loaded nodes.
			nodeGrid.DataBind();
		}

		/// <summary>
		/// Обработчик события "Перед визуализацией страницы"
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			MainMaster.RegisterIncludeScript("/Include/NodeList.js");
			// Both calls run on every render, so the flags follow the current session's rights.
			SetEnabledNavBarItems();
			SetEnabledPopupMenuItems();


			// Выбрать первую строку в списке, если она есть
			if (!IsPostBack)
			{
				// Only the first load selects a row; on postbacks the user's selection is left
				// alone. An empty list selects nothing.
				if (nodeGrid.VisibleRowCount > 0)
					nodeGrid.Selection.SelectRow(0);
			}
		}

		#endregion

		#region Служебные методы страницы

		/// <summary>
		/// Заполнить список групп объектов учета
		/// </summary>
		private void FillNodeGroupList()
		{
			// Заполнить список групп объектов учета
			nodeGroupList.DataSource = SessionContext.Server.NodeGroups.GetList();
			nodeGroupList.DataBind();
		}

		/// <summary>
		/// Задать активность пунктов навигационной панели
		/// </summary>
		private void SetEnabledNavBarItems()
		{
			// Only the first navigation group is scanned. Each known item name adds one
			// cp-prefixed entry to JSProperties, which DevExpress exposes on the client-side
			// control. Unknown names add nothing, and an absent item produces no flag.
			// JSProperties.Add throws on a repeated key, so each name may occur only once in the
			// group.
			foreach (NavBarItem item in navBar.Groups[0].Items)
			{
				switch (item.Name)
				{
					// The table, graph, electric power and last consumption items all map to
					// ElPointDataView. The report and summary items share
					// ElPointDataUploadOtherFormats.
					case "TableItem":
                        navBar.JSProperties.Add("cpTablePermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
                        break;
					case "GraphItem":
                        navBar.JSProperties.Add("cpGraphPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
                        break;
					case "ElectricPowerItem":
						navBar.JSProperties.Add("cpElectricPowerPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
						break;
					case "LastConsumptionItem":
                        navBar.JSProperties.Add("cpLastConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
                        break;
					case "ReportItem":
                        navBar.JSProperties.Add("cpReportPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataUploadOtherFormats));
                        break;
					case "SummaryConsumptionItem":
                        navBar.JSProperties.Add("cpSummaryConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataUploadOtherFormats));
                        break;
					case "TemperatureChartItem":
                        navBar.JSProperties.Add("cpTemperatureChartPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ReportTemperatureGraph));
                        break;
					case "ContractAnalysisItem":
                        navBar.JSProperties.Add("cpContractAnalysisPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ReportTprex));
                        break;
					case "DeviceEventsItem":
                        navBar.JSProperties.Add("cpDeviceEventsPermission", SessionContext.Server.IsPermissionGranted(AccessRight.HotLineStatisticsAnalysis));
						break;
				}
			}
		}

		/// <summary>
		/// Задать активность пунктов всплывающего меню
		/// </summary>
		private void SetEnabledPopupMenuItems()
		{
			// This uses the same name-to-right mapping as SetEnabledNavBarItems, applied to the
			// popup menu's top-level items and its own JSProperties. Both switches must be changed
			// together when an item or a right changes.
			foreach (MenuItem item in popupMenu.Items)
			{
				switch (item.Name)
				{
					case "TableItem":
                        popupMenu.JSProperties.Add("cpTablePermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
                        break;
					case "GraphItem":
                        popupMenu.JSProperties.Add("cpGraphPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
                        break;
					case "ElectricPowerItem":
						popupMenu.JSProperties.Add("cpElectricPowerPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
						break;
					case "LastConsumptionItem":
                        popupMenu.JSProperties.Add("cpLastConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataView));
                        break;
					case "ReportItem":
                        popupMenu.JSProperties.Add("cpReportPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataUploadOtherFormats));
                        break;
					case "SummaryConsumptionItem":
                        popupMenu.JSProperties.Add("cpSummaryConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ElPointDataUploadOtherFormats));
                        break;
					case "TemperatureChartItem":
                        popupMenu.JSProperties.Add("cpTemperatureChartPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ReportTemperatureGraph));
                        break;
					case "ContractAnalysisItem":
                        popupMenu.JSProperties.Add("cpContractAnalysisPermission", SessionContext.Server.IsPermissionGranted(AccessRight.ReportTprex));
                        break;
					case "DeviceEventsItem":
                        popupMenu.JSProperties.Add("cpDeviceEventsPermission", SessionContext.Server.IsPermissionGranted(AccessRight.HotLineStatisticsAnalysis));
						break;
				}
			}
		}

		#endregion

		#region Обработчики событий таблицы объектов учета "nodeGrid"

		/// <summary>
		/// Обработчик события "После создания строки"
		/// </summary>
		protected void nodeGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			if (e.RowType != GridViewRowType.Data)
				return;

			// Each of the six system columns gets its icon when the node has measure points of
			// that system; otherwise an empty URL hides the image. For example, a node with only
			// heat points shows the heat icon and five blank cells. Every cast needs its
			// HasMeasurePoints field to be a non-null bool.
			if ((bool)e.GetValue("Systems.Heat.HasMeasurePoints"))
				SetCellImage(e.VisibleIndex, "HasHeatImage", Images.GetImageUrlForSystemType(SystemType.Heat), "Теплоснабжение");
			else
				SetCellImage(e.VisibleIndex, "HasHeatImage", "", "");

			if ((bool)e.GetValue("Systems.HotWater.HasMeasurePoints"))
				SetCellImage(e.VisibleIndex, "HasHotWaterImage", Images.GetImageUrlForSystemType(SystemType.HotWater), "ГВС");
			else
				SetCellImage(e.VisibleIndex, "HasHotWaterImage", "", "");

			if ((bool)e.GetValue("Systems.ColdWater.HasMeasurePoints"))
				SetCellImage(e.VisibleIndex, "HasColdWaterImage", Images.GetImageUrlForSystemType(SystemType.ColdWater), "ХВС");
			else
				SetCellImage(e.VisibleIndex, "HasColdWaterImage", "", "");

			if ((bool)e.GetValue("Systems.Steam.HasMeasurePoints"))
				SetCellImage(e.VisibleIndex, "HasSteamImage", Images.GetImageUrlForSystemType(SystemType.Steam), "Пароснабжение");
			else
				SetCellImage(e.VisibleIndex, "HasSteamImage", "", "");

			if ((bool)e.GetValue("Systems.Gas.HasMeasurePoints"))
				SetCellImage(e.VisibleIndex, "HasGasImage", Images.GetImageUrlForSystemType(SystemType.Gas), "Газоснабжение");
			else
				SetCellImage(e.VisibleIndex, "HasGasImage", "", "");

			if ((bool)e.GetValue("Systems.Electricity.HasMeasurePoints"))
				SetCellImage(e.VisibleIndex, "HasElectricityImage", Images.GetImageUrlForSystemType(SystemType.Electricity), "Электроснабжение");
			else
				SetCellImage(e.VisibleIndex, "HasElectricityImage", "", "");
		}

		/// <summary>
		/// Обработчик события "Время отображения кнопки-раскрывателя"
		/// </summary>
		protected void nodeGrid_DetailRowGetButtonVisibility(object sender, ASPxGridViewDetailRowButtonEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			// A negative visible index has no data row to read flags from.
			if (e.VisibleIndex < 0)
				return;

			// GetRowValues with several fields returns an object array in the order listed here.
			// Index 3 is Gas and 4 is Steam, unlike the order in nodeGrid_HtmlRowCreated. The
			// expand button shows when any of the six flags is true.
			object[] hasMeasurePoints = (object[])nodeGrid.GetRowValues(e.VisibleIndex,
				"Systems.Heat.HasMeasurePoints",
				"Systems.HotWater.HasMeasurePoints",
				"Systems.ColdWater.HasMeasurePoints",
				"Systems.Gas.HasMeasurePoints",
				"Systems.Steam.HasMeasurePoints",
				"Systems.Electricity.HasMeasurePoints");

			if ((bool)hasMeasurePoints[0] ||
				(bool)hasMeasurePoints[1] ||
				(bool)hasMeasurePoints[2] ||
				(bool)hasMeasurePoints[3] ||
				(bool)hasMeasurePoints[4] ||
				(bool)hasMeasurePoints[5])
				e.ButtonState = GridViewDetailRowButtonState.Visible;
			else
				e.ButtonState = GridViewDetailRowButtonState.Hidden;
		}

		#endregion

		#region Обработчики событий таблиц точек учета "detailGrid"

		/// <summary>
		/// Обработчик события "После создания строки"
		/// </summary>
		protected void detailGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			if (e.RowType != GridViewRowType.Data)
				return;

			// The sender is the detail grid that raised the event, and several detail grids can
			// exist at once, so the overloads taking a grid are used. Each field read here must be
			// present in the data that detailGrid_OnInit loads with SystemInfo and AutoPollInfo.
			SetCellImageForSystemType(sender as ASPxGridView, e.VisibleIndex, (SystemType)e.GetValue("SystemType"));
			SetCellImageForMeasurePointState(sender as ASPxGridView, e.VisibleIndex, (MeasurePointState)e.GetValue("State"));
			SetCellImageForCommLinkType(sender as ASPxGridView, e.VisibleIndex, (CommunicationLink)e.GetValue("AutoPoll.CommLinkType"));
		}

		/// <summary>
		/// Задать изображение в ячейке таблицы системы учета
		/// </summary>
		private void SetCellImageForSystemType(ASPxGridView detailGrid, int visibleIndex, SystemType systemType)
		{
			string imageUrl = Images.GetImageUrlForSystemType(systemType);
			SetCellImage(detailGrid, visibleIndex, "SystemTypeIDImage", imageUrl, systemType.GetDescription());
		}

		/// <summary>
		/// Задать изображение в ячейке таблицы состояния точки учета
		/// </summary>
		private void SetCellImageForMeasurePointState(ASPxGridView detailGrid, int visibleIndex, MeasurePointState measurePointState)
		{
			string imageUrl = Images.GetImageUrlForMeasurePointState(measurePointState);
			// The tooltip and alternate text prefix the state's description with "Состояние
			// системы - " (system state).
			SetCellImage(detailGrid, visibleIndex, "MeasurePointStateImage", imageUrl, "Состояние системы - " + measurePointState.GetDescription());
		}

		/// <summary>
		/// Задать изображение в ячейке таблицы канала связи
		/// </summary>
		private void SetCellImageForCommLinkType(ASPxGridView detailGrid, int visibleIndex, CommunicationLink commLinkType)
		{
			string imageUrl = Images.GetImageUrlForCommLinkType(commLinkType);
			SetCellImage(detailGrid, visibleIndex, "CommLinkTypeImage", imageUrl, commLinkType.GetDescription());
		}

		/// <summary>
		/// Задать изображение в ячейке
		/// </summary>
		private void SetCellImage(ASPxGridView gridView, int visibleIndex, string controlId, string imageUrl, string alternateText)
		{
			// The image is looked up by controlId in this row's cell templates of the given grid.
			// When the URL is empty, it is hidden and a non-breaking space keeps the cell filled.
			ASPxImage img = gridView.FindRowCellTemplateControl(visibleIndex, null, controlId) as ASPxImage;

			if (imageUrl.Length > 0)
			{
				img.ImageUrl = imageUrl;
				img.ToolTip = alternateText;
				img.AlternateText = alternateText;
				img.Visible = true;
			}
			else
			{
				img.Visible = false;
				System.Web.UI.WebControls.Literal ltrl = new System.Web.UI.WebControls.Literal();
				ltrl.Text = "&nbsp;";
				img.Parent.Controls.Add(ltrl);
			}
		}

		/// <summary>
		/// Задать изображение в ячейке
		/// </summary>
		private void SetCellImage(int visibleIndex, string controlId, string imageUrl, string alternateText)
		{
			// This matches the grid-taking overload but is fixed to nodeGrid; only
			// nodeGrid_HtmlRowCreated calls it.
			ASPxImage img = nodeGrid.FindRowCellTemplateControl(visibleIndex, null, controlId) as ASPxImage;

			if (imageUrl.Length > 0)
			{
				img.ImageUrl = imageUrl;
				img.ToolTip = alternateText;
				img.AlternateText = alternateText;
				img.Visible = true;
			}
			else
			{
				img.Visible = false;
				System.Web.UI.WebControls.Literal ltrl = new System.Web.UI.WebControls.Literal();
				ltrl.Text = "&nbsp;";
				img.Parent.Controls.Add(ltrl);
			}
		}

		#endregion

		#region Обработчики событий таблицы объектов учета "nodeGrid"

		/// <summary>
		/// Обработчик события "После раскрытия детальной строки"
		/// </summary>
		protected void nodeGrid_DetailRowExpandedChanged(object sender, ASPxGridViewDetailRowEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			if (e.Expanded)
			{
				// Expanding a detail row also selects its master row, so the selection follows the
				// node the user opened. Collapsing leaves the selection as it was.
				nodeGrid.Selection.SelectRow(e.VisibleIndex);
			}
		}

		#endregion

		#region Обработчики событий таблиц точек учета "detailGrid"

		/// <summary>
		/// Обработчик события "При инициализации таблицы"
		/// </summary>
		protected void detailGrid_OnInit(object sender, EventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			ASPxGridView gridView = sender as ASPxGridView;
			// GetMasterRowKeyValue gives the key of the node row this detail grid sits under, and
			// the cast needs nodeGrid's key field to be an int. The grid is bound at init, so its
			// rows exist before its row events fire.
			int nodeId = (int)gridView.GetMasterRowKeyValue();
			gridView.DataSource = SessionContext.Server.MeasurePoints.GetListByNode(nodeId, MeasurePointInfoFlags.SystemInfo | MeasurePointInfoFlags.AutoPollInfo);
			gridView.DataBind();
		}

		#endregion

		#region Обработчики событий обратного вызова

		/// <summary>
		/// Обработчик события "Обратный вызов"
		/// </summary>
		protected void nodeGrid_CustomCallback(object sender, DevExpress.Web.ASPxGridViewCustomCallbackEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			// Any custom callback, whatever its parameter, sends the node grid back to its first
			// page.
			nodeGrid.PageIndex = 0;
		}

		#endregion

		#region Обработчики событий сортировки строк

		/// <summary>
		/// Обработчик события "Сортировка строк"
		/// </summary>
		protected void nodeGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
		{
			if ((e.Value1 is string) && (e.Value2 is string))
			{
				// Only string pairs use the natural comparison; all other pairs keep the default
				// order.
				e.Result = SortUtils.NaturalCompareStrings((string)e.Value1, (string)e.Value2);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Обработчик события "Сортировка строк"
		/// </summary>
		protected void detailGrid_CustomColumnSort(object sender, DevExpress.Web.CustomColumnSortEventArgs e)
		{
			if ((e.Value1 is string) && (e.Value2 is string))
			{
				// Detail grids use the same comparison as the node grid, so names sort the same
				// way at both levels.
				e.Result = SortUtils.NaturalCompareStrings((string)e.Value1, (string)e.Value2);
				e.Handled = true;
			}
		}

		#endregion

		#region Обработчики событий списка панели навигации

		/// <summary>
		/// Обработчик события "При нажатии пункта меню"
		/// </summary>
		protected void popupMenu_ItemClick(object source, MenuItemEventArgs e)
		{
			// Every server-side click of a popup item raises an exception that names the item.
			throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта контекстного меню: \"{0}\"", e.Item.Name));
		}

		/// <summary>
		/// Обработчик события "При нажатии пункта панели навигации"
		/// </summary>
		protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
		{
			// Server-side navigation bar clicks also raise an exception that names the item.
			throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
		}

		#endregion

		#region Обработчики событий списка фильтрации наличия приборов учета

		/// <summary>
		/// Обработчик события "Перед заполнением элементов меню фильтрации по столбцу"
		/// </summary>
		protected void nodeGrid_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
		{
			// Only the six system-presence columns are relabelled; other header filters keep their
			// items.
			if ((e.Column.Name == "HasHeat") || (e.Column.Name == "HasHotWater") ||
				(e.Column.Name == "HasColdWater") || (e.Column.Name == "HasGas") || (e.Column.Name == "HasElectricity") || (e.Column.Name == "HasSteam"))
			{
				foreach (FilterValue fltrVal in e.Values)
				{
					// Filter values arrive as strings, and a true flag appears as "True". It is
					// shown as "Есть" (present), while other values keep their default text.
					if (fltrVal.IsFilterByValue && (fltrVal.Value == "True"))
						fltrVal.DisplayText = "Есть";
				}
			}
		}

		#endregion

		#region Обработчики событий неприсоединенных столбцов таблицы

		/// <summary>
		/// Обработчик события "При получении неприсоединенных данных столбца таблицы"
		/// </summary>
		protected void nodeGrid_CustomUnboundColumnData(object sender, ASPxGridViewColumnDataEventArgs e)
		{
			// Only value reads for rows that exist in the data source are served; a negative row
			// index is skipped.
			if (e.IsGetData && (e.ListSourceRowIndex >= 0))
			{
				// The sender's DataSource must be a MeasurePoint array indexed in the same order
				// as ListSourceRowIndex.
				MeasurePoint measPoint = ((MeasurePoint[])((ASPxGridView)sender).DataSource)[e.ListSourceRowIndex];

				if (e.Column.FieldName == "MeterSerialNumber")
				{
					// Counter wins over Device: a point with both shows the counter's serial
					// number, and a point with neither gets a null cell.
					if (measPoint.Counter != null)
						e.Value = measPoint.Counter.SerialNumber;
					else if (measPoint.Device != null)
						e.Value = measPoint.Device.SerialNumber;
					else
						e.Value = null;
				}

				if (e.Column.FieldName == "MeterDeviceType")
				{
					// The same preference applies here, taking the counter model title first and
					// then the device type title.
					if (measPoint.Counter != null)
						e.Value = measPoint.Counter.Model.Title;
					else if (measPoint.Device != null)
						e.Value = measPoint.Device.DeviceType.Title;
					else
						e.Value = null;
				}
			}
		}

		#endregion
	}
}
