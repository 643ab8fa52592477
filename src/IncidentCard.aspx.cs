/*
 * Shows one incident card. Page_Init checks on the first request that all required controls exist.
 * Page_Load parses the Id query parameter into contingencyId. Page_LoadComplete then loads that
 * incident with its log, fills the labels and binds the log grid. Unparsable or unknown ids send
 * the user to the main page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Rallatro;
using Rallatro.Diag;
using Rallatro.Web;
using Rallatro.Web.Client;

using DevExpress.Web;
using Rallatro.Utils;

namespace Rallatro.Web
{
    /// <summary>Представляет web-страницу карточки инцидента.</summary>
    public partial class IncidentCard : BasePage
    {
        #region Private fields

        /// <summary>
        /// Set by ParseInputParams during Page_Load and read in Page_LoadComplete; stays 0 when Id
        /// does not parse.
        /// </summary>
        private int contingencyId;

        #endregion

        #region Page events handlers

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                string[] controlIdList = new string[]
                {
                    "cardPanel", "objectType", "objectTitle", "address", "type", "importanceImage", "importance",
                    "isClosedImage", "isClosed", "startDate", "endDate", "description",
                    "incidentLogPanel", "incidentLogGrid",
                };
                // On failure the checker has already redirected to the error page; this return
                // only ends Page_Init.
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, controlIdList)) return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            ParseInputParams();
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            // ObtainLog requests the incident's log entries, which are bound to incidentLogGrid
            // below.
            Incident incident = SessionContext.Server.Incidents.GetById(contingencyId, IncidentInfoFlags.ObtainLog);

            if (incident == null)
            {
                Redirect.ToMainPage();
                return;
            }

            // A non-null MeasurePointId selects the first label text; otherwise the second is
            // used.
            objectType.Text = incident.MeasurePointId != null ? "Точка учета" : "Объект учета";
            objectTitle.Text = incident.ObjectTitle;
            address.Text = incident.Address;
            type.Text = incident.Type.GetDescription();
            importanceImage.ImageUrl = Images.GetImageUrlForIncidentImportance(incident.Importance);
            importance.Text = incident.Importance.GetDescription();
            // Open incidents get an empty image URL, so the check mark appears only for closed
            // ones.
            isClosedImage.ImageUrl = incident.IsClosed ? "/Images/check2.png" : "";
            isClosed.Text = incident.IsClosed ? "Закрыта" : "Открыта";
            startDate.Text = incident.StartDateTime.ToString("dd.MM.yyyy HH:mm:ss");
            endDate.Text = incident.EndDateTime.ToString("dd.MM.yyyy HH:mm:ss");
            description.Text = incident.Description;

            incidentLogGrid.DataSource = incident.Log;
            incidentLogGrid.DataBind();
        }

        #endregion

        #region Private methods

        /// <summary>Разбирает входные параметры страницы.</summary>
        private void ParseInputParams()
        {
            // A missing Id becomes an empty string, which fails TryParse; for example, Id=abc
            // leaves contingencyId at 0 and redirects.
            if (!int.TryParse(Server.UrlDecode(Request.QueryString["Id"] ?? ""), out contingencyId))
            {
                Redirect.ToMainPage();
            }
        }

        #endregion

        #region Grid events

        /// <summary>Обрабатывает событие, возникающее перед выводом значения ячейки в оперативную таблицу.</summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Объект, содержащий параметры события.</param>
        protected void incidentLogGrid_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            if (e.VisibleRowIndex < 0) return;

            if (e.Column.Name == "Date")
            {
                // Only the Date column is reformatted, to a two-digit year; the cast requires that
                // column to hold DateTime values.
                e.DisplayText = ((DateTime)e.Value).ToString("dd.MM.yy HH:mm:ss");
            }
        }

        #endregion
    }
}
