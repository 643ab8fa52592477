/*
 * Shows the properties of one measure point whose Id arrives in the ObjectId query string.
 * Page_Init checks the required controls on the first request, and Page_Load parses the Id into
 * objectId. Page_LoadComplete runs after Page_Load; it loads the point with equipment and poll
 * settings and fills the labels. An unparsable Id or a missing point sends the user to the main
 * page.
 */
using System;
using DevExpress.Web;
using Rallatro.Core;
using Rallatro.Utils;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница со свойствами точки учета.
	/// </summary>
	public partial class MeasurePointCard : BasePage
	{
		private int objectId;

		/// <summary>
		/// Обработка события инициализации страницы.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				string[] controlsToCheck =
				{
					"title",
					"cardPanel",
					"address",
					"systemImage",
					"system",
					"number",
					"comment",
					"device",
					"deviceSerialNumber"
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
			ParseInputParams();
		}

		/// <summary>
		/// Обработка события после загрузки страницы.
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			MeasurePoint measurePoint = SessionContext.Server.MeasurePoints.GetById(objectId, MeasurePointInfoFlags.Equipment | MeasurePointInfoFlags.PollSettings);

			if (measurePoint == null)
			{
				Redirect.ToMainPage();
				return;
			}

			title.Text = measurePoint.FullTitle;
			address.Text = measurePoint.Address;
			// Null and 0 both leave the label empty; 15 shows "15".
			number.Text = (measurePoint.Number != 0 && measurePoint.Number.HasValue) ? measurePoint.Number.ToString() : "";
			comment.Text = measurePoint.Comment;
			systemImage.ImageUrl = Images.GetImageUrlForSystemType(measurePoint.SystemType);
			system.Text = measurePoint.SystemType.GetDescription();

			// Device and counter labels are filled only when that equipment is present; otherwise
			// they are left unchanged.
			if (measurePoint.Device != null)
			{
				device.Text = measurePoint.Device.DeviceType.Title;
				deviceSerialNumber.Text = measurePoint.Device.SerialNumber;
			}

            if (measurePoint.Counter != null)
            {
                counter.Text = measurePoint.Counter.Model.Title;
                counterSerialNumber.Text = measurePoint.Counter.SerialNumber;
            }
		}

		/// <summary>
		/// Разбирает параметры, пришедшие со страницы-источника.
		/// </summary>
		private void ParseInputParams()
		{
			// A missing parameter becomes an empty string, so TryParse fails and the page
			// redirects; "42" sets objectId to 42.
			if (!int.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out objectId))
			{
				Redirect.ToMainPage();
			}
		}
	}
}
