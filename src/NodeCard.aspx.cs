/*
 * Shows a read-only card for one accounting object (node), chosen by the ObjectId query parameter.
 * On the first request Page_Init checks that every markup control the code uses exists. Page_Load
 * then parses the id into objectId, and Page_LoadComplete loads the node from the session's server
 * connection, copies its fields into labels and binds its measure points to the grid. Each data
 * row of that grid gets a system-type icon through HtmlRowCreated. String columns are ordered by
 * SortUtils.NaturalCompareStrings.
 */
using System;
using System.Web;
using System.Web.UI;
using DevExpress.Web;
using Rallatro.Core;
using Rallatro.Web.Client;
using Rallatro.Web.Session;
using Rallatro.Utils;
using System.Web.UI.WebControls;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница карточки объекта учета
	/// </summary>
	public class NodeCard : BasePage
	{
		/// <summary>
		/// Идентификатор объекта учета
		/// </summary>
		private int objectId;

		protected ASPxLabel title;
		protected ASPxRoundPanel cardPanel;
		protected ASPxLabel address;
		protected ASPxLabel number;
		protected ASPxLabel comment;
		protected ASPxLabel customer;
		protected ASPxLabel responsibleName;
		protected ASPxLabel responsiblePhone;
		protected ASPxLabel serviceCompany;
		protected ASPxLabel serviceMan;
		protected ASPxRoundPanel measurePointsPanel;
		protected ASPxGridView measurePointsGrid;

		#region Обработчики событий страницы

		/// <summary>
		/// Обработчик события "Инициализация страницы"
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			// The control check runs only on the first request; postbacks skip it. When the check
			// fails, the handler stops here.
			if (!IsPostBack)
			{
				// Проверить наличие обязательных элементов страницы
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this,
					"title", "cardPanel", "address", "number", "comment",
					"customer", "responsibleName", "responsiblePhone",
					"serviceCompany", "serviceMan", "measurePointsPanel", "measurePointsGrid"))
					return;
			}
		}

		/// <summary>
		/// Обработчик события "Загрузка страницы"
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			ParseInputParams();
		}

		/// <summary>
		/// Обработчик события "Завершение загрузки страницы"
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			// Получить объект учета
			Node node = SessionContext.Server.Nodes.GetById(objectId, NodeInfoFlags.CommInfo | NodeInfoFlags.CustomerInfo);

			// When GetById returns null, the user is sent to the main page and no label is filled.
			// This includes the id 0 left behind by a failed parse.
			if (node == null)
			{
				Redirect.ToMainPage();
				return;
			}

			// Заполнить поля
			title.Text = node.Title;
			address.Text = node.Address;
			// Number is nullable, and both null and 0 give an empty label: null gives "", 0 gives
			// "", 42 gives "42".
			number.Text = (node.Number == null || node.Number == 0) ? "" : node.Number.ToString();
			comment.Text = node.Comment;
			// Customer, service company and serviceman are optional references. A null reference
			// gives an empty label instead of dereferencing null.
			customer.Text = node.Customer == null ? "" : node.Customer.Title;
			responsibleName.Text = node.ResponsibleName;
			responsiblePhone.Text = node.ResponsiblePhone;
			serviceCompany.Text = node.ServiceCompany == null ? "" : node.ServiceCompany.Title;
			serviceMan.Text = node.Serviceman == null ? "" : node.Serviceman.Name;

			// Заполнить точки учета
			measurePointsGrid.DataSource = node.Systems.GetAllMeasurePoints();
			// Each data row built from this source is then decorated by
			// measurePointsGrid_HtmlRowCreated. That handler needs every item to expose a
			// SystemType value.
			measurePointsGrid.DataBind();
		}

		/// <summary>
		/// Обработчик события "Перед визуализацией страницы"
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			MainMaster.RegisterIncludeScript("/Include/NodeCard.js");
		}

		#endregion

		#region Служебные методы страницы

		/// <summary>
		/// Разобрать входные параметры
		/// </summary>
		private void ParseInputParams()
		{
			// A missing parameter becomes "" and fails to parse, and TryParse then leaves objectId
			// at 0. For example, ObjectId=15 gives 15, while ObjectId=abc gives 0 and a redirect.
			if (!Int32.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out objectId))
			{
				Redirect.ToMainPage();
			}
		}

		#endregion

		#region Обработчики событий таблицы точек учета "measurePointsGrid"

		/// <summary>
		/// Обработчик события "После создания строки"
		/// </summary>
		protected void measurePointsGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
		{
			if (MainMaster.IsTerminating)
				return;

			// Header, group and footer rows carry no SystemType value, so only data rows get an
			// icon.
			if (e.RowType != GridViewRowType.Data)
				return;

			SetCellImageForSystemType(e.VisibleIndex, (SystemType)e.GetValue("SystemType"));
		}

		/// <summary>
		/// Задать изображение в ячейке таблицы системы учета
		/// </summary>
		private void SetCellImageForSystemType(int visibleIndex, SystemType systemType)
		{
			string imageUrl = Images.GetImageUrlForSystemType(systemType);
			SetCellImage(visibleIndex, "SystemTypeIDImage", imageUrl, systemType.GetDescription());
		}

		/// <summary>
		/// Задать изображение в ячейке
		/// </summary>
		private void SetCellImage(int visibleIndex, string controlId, string imageUrl, string alternateText)
		{
			ASPxImage img = measurePointsGrid.FindRowCellTemplateControl(visibleIndex, null, controlId) as ASPxImage;

			// An empty URL means there is no image for this value. The image is hidden and a
			// non-breaking space literal is added to its parent so the cell still has content.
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
				Literal ltrl = new Literal();
				ltrl.Text = "&nbsp;";
				img.Parent.Controls.Add(ltrl);
			}
		}

		#endregion

		#region Обработчики событий сортировки строк


		/// <summary>
		/// Обработчик события "Сортировка строк"
		/// </summary>
		protected void measurePointsGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
		{
			if ((e.Value1 is string) && (e.Value2 is string))
			{
				// Only pairs where both values are strings use the natural comparison. Any other
				// pair, including one with a null, keeps the grid's default order because Handled
				// stays false.
				e.Result = SortUtils.NaturalCompareStrings((string)e.Value1, (string)e.Value2);
				e.Handled = true;
			}
		}

		#endregion
	}
}
