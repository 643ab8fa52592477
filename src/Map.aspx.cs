using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Web;

using Rallatro;
using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Data;
using Rallatro.Networking;
using Rallatro.Common;
using Rallatro.Interop;
using Rallatro.Serialization;
using Rallatro.Web.Client;

using DevExpress.Web;

using Rallatro.Utils;

namespace Rallatro.Web
{
    /// <summary>Представляет веб-страницу просмотра мнемосхемы.</summary>
    public partial class Map : BasePage
    {
        private static readonly string CLASS_NAME = typeof(Map).FullName;

        #region Private fields

        private MapInfo[] mapList;
        private MapInfo map;
        private RallatroServer rallatroServer = null;
        private NotificationEntry measurePointStateNotification = null;
        private NotificationEntry lastConsumptionNotification = null;

        #endregion

        #region Protected controls

        /// <summary>Элемент управления - выпадающий список выбора строения мнемосхемы.</summary>
        private ASPxComboBox mapComboBox { get { return (ASPxComboBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("mapComboBox"); } }

        /// <summary>Элемент управления - кнопка инициализации выбранных параметров формирования.</summary>
        private ASPxButton applyButton { get { return (ASPxButton)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("applyButton"); } }

        #endregion

        #region Private properties

        /// <summary>Ключ с которым закешированы мнемосхема и последние данные со своими параметрами.</summary>
        private string cacheKey
        {
            // Kept in ViewState so the key generated on the first request survives postbacks.
            // Instance fields such as rallatroServer are not restored this way.
            get { return (string)ViewState["CacheKey"]; }
            set { ViewState["CacheKey"] = value; }
        }

        #endregion

        #region Page events handlers

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                string[] controlIdList = new string[]{"loadingPanel", "mapCanvas", "navBar", "paramsBar", "panel", "mapComboBox", "applyButton"};
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, controlIdList)) return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!SessionContext.Server.IsOperationAllowed(OperationID.Map_View))
            {
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Получение мнемосхемы / списка мнемосхем\", обратитесь к администратору.");
                return;
            }

            // Handlers added in code are not persisted, so the Click handler is attached on every
            // request. It must be attached before postback events are raised, which happens after
            // Load.
            applyButton.Click += new EventHandler(applyButton_Click);
            mapList = MapInfo.GetList();
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            if (mapList.Length > 0)
            {
                if (!IsPostBack) FillMapList();

                if (!IsPostBack)
                {
                    // A new GUID is made only on the first request, so every postback of the same
                    // page view reuses one cache slot. Separate browser tabs get separate slots.
                    cacheKey = Guid.NewGuid().ToString();

                    rallatroServer = SessionContext.Server;
                    // MapCache.CachedObjectRemoved is static and shared by every open page, so
                    // each instance subscribes here and RemoveBrodcastHandler acts only when the
                    // removed key equals its own cacheKey.
                    MapCache.CachedObjectRemoved += RemoveBrodcastHandler;
                    AppLogger.LogDebug("Подписываемся на уведомления изменений точки учета и последних данных потребления. HashCode экземпляра страницы: " + GetHashCode(), CLASS_NAME);

                    // The entries returned here are passed to MapCache with every cached change,
                    // so the removal event can hand them back for RemoveNotification.
                    measurePointStateNotification = SessionContext.Server.AddNotification(20126, 3, -1, true, MeasurePoint_ReceivedChangedNotify, null);
                    lastConsumptionNotification = SessionContext.Server.AddNotification(20281, 3, -1, true, MeasurePoint_ReceivedLastDataChangedNotify, null);
                }

                // Script registrations are not kept between requests, so the key is re-registered
                // on every request, postbacks included. A GUID string has only hex digits and
                // hyphens, so wrapping it in double quotes gives a valid JavaScript string.
                ClientScript.RegisterArrayDeclaration("CacheKey", "\"" + cacheKey + "\"");
            }
            else MessageWindow.ShowInformationMessage("Нет мнемосхем доступных для просмотра.");

            // Button Click events fire between Load and LoadComplete, so after an applyButton
            // postback, map has already been chosen by InitializeParams when the map objects are
            // loaded below.
            if (!IsPostBack) SetDefaultParams();

            if (mapList.Length > 0)
            {
                List<MapElement> mapElements = map.LoadMapObjects();
                RegisterRealMapBounds(mapElements);
                RegisterMapElementsOnPage(mapElements);

                if (!MessageWindow.IsShowOnPageLoad) mapComboBox.Focus();
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            MainMaster.RegisterIncludeScript("/Include/jquery.mousewheel.min.js");
            MainMaster.RegisterIncludeScript("/Include/Map.js");
            MainMaster.RegisterIncludeScript("/Include/jquery.draw.js");
            SetEnabledNavBarItems();
        }

        #endregion

        #region Events handlers

        private void applyButton_Click(object sender, EventArgs e)
        {
            InitializeParams();
        }

        private void MeasurePoint_ReceivedChangedNotify(PropertyBag notifyData, object userState)
        {
            EntityOperationType operationType = (EntityOperationType)((byte)notifyData[Notification.Operation]);

            // Only updates that carry a state value are forwarded. Other operations and updates
            // without the state key are dropped.
            if (operationType == EntityOperationType.Update)
            {
                if (notifyData.Contains(Notification.MeasurePointState))
                {
                    int id = (int)notifyData[Notification.MeasurePointID];
                    MeasurePointState state = (MeasurePointState)((int)notifyData[Notification.MeasurePointState]);

                    AjaxMeasurePointState measurePointState = new AjaxMeasurePointState();
                    measurePointState.id = id;
                    // The byte cast keeps only the low 8 bits, matching the byte written as st in
                    // GenerateJSPoint, so client-side values compare equal.
                    measurePointState.st = (byte)state;

                    MapCache.AddMeasurePointStateInCache(rallatroServer, measurePointStateNotification, lastConsumptionNotification, cacheKey, measurePointState);
                }
            }
        }

        private void MeasurePoint_ReceivedLastDataChangedNotify(PropertyBag notifyData, object userState)
        {
            // The consumption record is flattened field by field into a plain DTO, so the web
            // methods can return it to the client as a flat object keyed by measure point id.
            LastDataChangedNotifyParams notification = (LastDataChangedNotifyParams)SerializationHelper.FromPropertyBag(notifyData);

            AjaxMeasurePointLastData measurePointLastData = new AjaxMeasurePointLastData();
            measurePointLastData.id = notification.MeasurePointId;
            measurePointLastData.T_in = notification.Consumption.T_in;
            measurePointLastData.T_out = notification.Consumption.T_out;
            measurePointLastData.T_cw = notification.Consumption.T_cw;
            measurePointLastData.T_outdoor = notification.Consumption.T_outdoor;
            measurePointLastData.V_in = notification.Consumption.V_in;
            measurePointLastData.V_out = notification.Consumption.V_out;
            measurePointLastData.M_in = notification.Consumption.M_in;
            measurePointLastData.M_out = notification.Consumption.M_out;
            measurePointLastData.Q_in = notification.Consumption.Q_in;
            measurePointLastData.Q_out = notification.Consumption.Q_out;
            measurePointLastData.Q_delta = notification.Consumption.Q_delta;
            measurePointLastData.P_in = notification.Consumption.P_in;
            measurePointLastData.P_out = notification.Consumption.P_out;
            measurePointLastData.T = notification.Consumption.T;
            measurePointLastData.P = notification.Consumption.P;
            measurePointLastData.V = notification.Consumption.V;
            measurePointLastData.V_std = notification.Consumption.V_std;
            measurePointLastData.Ap1 = notification.Consumption.Ap1;
            measurePointLastData.An1 = notification.Consumption.An1;
            measurePointLastData.Rp1 = notification.Consumption.Rp1;
            measurePointLastData.Rn1 = notification.Consumption.Rn1;
            measurePointLastData.Ap2 = notification.Consumption.Ap2;
            measurePointLastData.An2 = notification.Consumption.An2;
            measurePointLastData.Rp2 = notification.Consumption.Rp2;
            measurePointLastData.Rn2 = notification.Consumption.Rn2;
            measurePointLastData.Ap3 = notification.Consumption.Ap3;
            measurePointLastData.An3 = notification.Consumption.An3;
            measurePointLastData.Rp3 = notification.Consumption.Rp3;
            measurePointLastData.Rn3 = notification.Consumption.Rn3;
            measurePointLastData.Ap4 = notification.Consumption.Ap4;
            measurePointLastData.An4 = notification.Consumption.An4;
            measurePointLastData.Rp4 = notification.Consumption.Rp4;
            measurePointLastData.Rn4 = notification.Consumption.Rn4;

            MapCache.AddMeasurePointLastDataInCache(rallatroServer, measurePointStateNotification, lastConsumptionNotification, cacheKey, measurePointLastData);
        }

        private void RemoveBrodcastHandler(string cacheKey, RallatroServer rallatroServer, NotificationEntry measurePointStateNotification, NotificationEntry lastConsumptionNotification)
        {
            // The parameters shadow the fields of the same names, so this comparison checks the
            // event's key against this page's own key. Events for other pages' keys are ignored.
            if (this.cacheKey == cacheKey)
            {
                if (rallatroServer == null) AppLogger.LogError("Не удалось получить экземпляр для работы с сервером ЛЭРС УЧЕТ.", CLASS_NAME);
                else
                {
                    AppLogger.LogDebug("Отписываемся от уведомлений изменений точки учета и последних данных потребления. HashCode экземпляра страницы: " + GetHashCode(), CLASS_NAME);

                    rallatroServer.RemoveNotification(measurePointStateNotification);
                    rallatroServer.RemoveNotification(lastConsumptionNotification);

                    // Detaching removes the reference the static event holds to this page
                    // instance. It happens only after a matching key and a non-null server, so
                    // after an error the handler stays attached.
                    MapCache.CachedObjectRemoved -= RemoveBrodcastHandler;
                }
            }
        }

        #endregion

        #region Page methods

        /// <summary>Класс для сериализации состояния точки учета.</summary>
        public class AjaxMeasurePointState
        {
            /// <summary>Идентификатор точки учета.</summary>
            public int id;
            /// <summary>Состояние точки учета.</summary>
            public int st;
        }

        /// <summary>Класс для сериализации последних данных.</summary>
        public class AjaxMeasurePointLastData
        {
            /// <summary>Идентификатор точки учета.</summary>
            public int id;
            /// <summary>T_in</summary>
            public double? T_in;
            /// <summary>T_out</summary>
            public double? T_out;
            /// <summary>T_cw</summary>
            public double? T_cw;
            /// <summary>T_outdoor</summary>
            public double? T_outdoor;
            /// <summary>V_in</summary>
            public double? V_in;
            /// <summary>V_out</summary>
            public double? V_out;
            /// <summary>M_in</summary>
            public double? M_in;
            /// <summary>M_out</summary>
            public double? M_out;
            /// <summary>Q_in</summary>
            public double? Q_in;
            /// <summary>Q_out</summary>
            public double? Q_out;
            /// <summary>Q_delta</summary>
            public double? Q_delta;
            /// <summary>P_in</summary>
            public double? P_in;
            /// <summary>P_out</summary>
            public double? P_out;
            /// <summary>T</summary>
            public double? T;
            /// <summary>P</summary>
            public double? P;
            /// <summary>V</summary>
            public double? V;
            /// <summary>V_std</summary>
            public double? V_std;
            /// <summary>Ap1</summary>
            public double? Ap1;
            /// <summary>An1</summary>
            public double? An1;
            /// <summary>Rp1</summary>
            public double? Rp1;
            /// <summary>Rn1</summary>
            public double? Rn1;
            /// <summary>Ap2</summary>
            public double? Ap2;
            /// <summary>An2</summary>
            public double? An2;
            /// <summary>Rp2</summary>
            public double? Rp2;
            /// <summary>Rn2</summary>
            public double? Rn2;
            /// <summary>Ap3</summary>
            public double? Ap3;
            /// <summary>An3</summary>
            public double? An3;
            /// <summary>Rp3</summary>
            public double? Rp3;
            /// <summary>Rn3</summary>
            public double? Rn3;
            /// <summary>Ap4</summary>
            public double? Ap4;
            /// <summary>An4</summary>
            public double? An4;
            /// <summary>Rp4</summary>
            public double? Rp4;
            /// <summary>Rn4</summary>
            public double? Rn4;
        }

        /// <summary>Получает массив состояний точек учета, измененных с момента последней выборки.</summary>
        /// <param name="cacheKey">Ключ с которым закеширована мнемосхема.</param>
        [System.Web.Services.WebMethod]
        public static object[] GetChangedMeasurePointStateList(string cacheKey)
        {
            // Any exception makes the web method return null instead of an array, so client code
            // must accept null as "nothing this time".
            try
            {
                return MapCache.ExtractMeasurePointState(cacheKey);
            }
            catch (Exception ex)
            {
                string shortMessageText = "Ошибка при получении списка измененных состояний точек учета.";

                AppLogger.LogError(shortMessageText + ".\n\n" + ExceptionUtils.Dump(ex), CLASS_NAME);
                // Timeout, processing and disconnect errors from the server are only logged. Every
                // other exception is also sent as a bug report when that is enabled in the
                // configuration.
                if (Configuration.SendBugReport && ex is RequestTimeoutException == false && ex is RequestProcessingException == false && ex is RequestDisconnectException == false)
                    WebBugReport.Send(shortMessageText, ExceptionUtils.Dump(ex));
            }
            return null;
        }

        /// <summary>Получает массив последних данных, измененных с момента последней выборки.</summary>
        /// <param name="cacheKey">Ключ с которым закеширована мнемосхема и измененные последние данные.</param>
        [System.Web.Services.WebMethod]
        public static object[] GetChangedMeasurePointLastDataList(string cacheKey)
        {
            try
            {
                return MapCache.ExtractMeasurePointLastData(cacheKey);
            }
            catch (Exception ex)
            {
                string shortMessageText = "Ошибка при получении списка измененных последних данных потребления.";

                AppLogger.LogError(shortMessageText + ".\n\n" + ExceptionUtils.Dump(ex), CLASS_NAME);
                if (Configuration.SendBugReport && ex is RequestTimeoutException == false && ex is RequestProcessingException == false && ex is RequestDisconnectException == false)
                    WebBugReport.Send(shortMessageText, ExceptionUtils.Dump(ex));
            }
            return null;
        }

        #endregion

        #region Private methods

        /// <summary>Заполняет выпадающий список строений.</summary>
        private void FillMapList()
        {
            // The item value is the map Id. InitializeParams casts it back to int to find the
            // MapInfo.
            foreach (MapInfo mi in mapList) mapComboBox.Items.Add(mi.Title, mi.Id);
        }
        
        /// <summary>Устанавливает параметры формирования по умолчанию.</summary>
        private void SetDefaultParams()
        {
            // Index 0 is selected only when the list has items.
            if (mapComboBox.Items.Count > 0) mapComboBox.SelectedIndex = 0;
            InitializeParams();
        }

        /// <summary>Выполняет инициализацию выбранных параметров формирования.</summary>
        private void InitializeParams()
        {
            foreach (MapInfo mi in mapList)
            {
                // The loop does not stop at the first match, so with duplicate Ids the last one
                // wins. With no match, map keeps its previous value.
                if (mi.Id == (int)mapComboBox.SelectedItem.Value) map = mi;
            }
        }

        /// <summary>Устанавливает видимость элементов управления на боковой панели в зависимости от прав клиента.</summary>
        private void SetEnabledNavBarItems()
        {
            foreach (NavBarItem navBarItem in navBar.Groups[0].Items)
            {
                switch (navBarItem.Name)
                {
                    case "TableItem":
                        // A flag is added only for items present in the first group. Table, graph
                        // and last-consumption items share the Parameters right; reports use the
                        // Reports right.
                        navBar.JSProperties.Add("cpTablePermission", SessionContext.Server.IsPermissionGranted(AccessRight.Parameters));
                        break;
                    case "GraphItem":
                        navBar.JSProperties.Add("cpGraphPermission", SessionContext.Server.IsPermissionGranted(AccessRight.Parameters));
                        break;
                    case "ReportItem":
                        navBar.JSProperties.Add("cpReportPermission", SessionContext.Server.IsPermissionGranted(AccessRight.Reports));
                        break;
                    case "LastConsumptionItem":
                        navBar.JSProperties.Add("cpLastConsumptionPermission", SessionContext.Server.IsPermissionGranted(AccessRight.Parameters));
                        break;
                }
            }
        }

        /// <summary>Регистрация "реальных" размеров мнемосхемы.</summary>
        private void RegisterRealMapBounds(List<MapElement> mapElements)
        {
            Rectangle realMapBounds = CalcRealMapBounds(mapElements);
            // A 5 px margin is added on every side. For example, bounds (20, 30, 100×50) become
            // (15, 25, 110×60).
            realMapBounds.X -= 5;
            realMapBounds.Y -= 5;
            realMapBounds.Width += 10;
            realMapBounds.Height += 10;

            ClientScript.RegisterArrayDeclaration("RealMapBounds", "{" + string.Format("x:{0},y:{1},width:{2},height:{3}", realMapBounds.X, realMapBounds.Y, realMapBounds.Width, realMapBounds.Height) + "}");
        }

        /// <summary>Возвращает координаты вершины левого верхнего угла и ширину и высоту охватывающего прямоугольника.</summary>
        private Rectangle CalcRealMapBounds(List<MapElement> mapElements)
        {
            // Rectangle.Empty marks "no element yet". With no elements, or only horizontal lines,
            // the empty rectangle is returned and registered as (-5, -5, 10×10).
            Rectangle realMapBounds = Rectangle.Empty;
            foreach (MapElement mapElement in mapElements)
            {
                // Horizontal lines are left out of the bounds, although they are still drawn as
                // primitives.
                if (mapElement.Type == MapObjectType.Line_Horizontal) continue;
                Rectangle curElementRect = mapElement.GetBoundsRectangle();
                // IsEmpty is true only when X, Y, width and height are all zero, so a first
                // element at (0, 0) with zero size does not start the union.
                if (realMapBounds.IsEmpty) realMapBounds = curElementRect;
                else realMapBounds = Rectangle.Union(realMapBounds, curElementRect);
            }

            return realMapBounds;
        }

        /// <summary>Регистрация и инициализация элементов мнемосхемы.</summary>
        private void RegisterMapElementsOnPage(List<MapElement> mapElements)
        {
            string points = "";
            string primitives = "";
            string labels = "";

            foreach (MapElement mapEl in mapElements)
            {
                switch (mapEl.Type)
                {
                    case MapObjectType.Image:
                        byte[] buffer = mapEl.LoadImageFromServer();

                        ASPxBinaryImage image = new ASPxBinaryImage();
                        image.CssClass = "map_image";
                        image.EnableViewState = false;
                        image.ContentBytes = buffer;    // Контент размещается после загрузки страницы. 
                        image.Width = mapEl.dX;
                        image.Height = mapEl.dY;
                        // Positions are percentages of the canvas size, so images scale with it.
                        // For example, X = 150 on a 600 px canvas gives "25%". InvariantCulture
                        // keeps a dot as the decimal separator.
                        image.Style.Add("left", ((double)mapEl.X * 100 / (int)mapCanvas.Width.Value).ToString(CultureInfo.InvariantCulture) + "%");
                        image.Style.Add("top", ((double)mapEl.Y * 100 / (int)mapCanvas.Height.Value).ToString(CultureInfo.InvariantCulture) + "%");
                        image.Style.Add("border", mapEl.DefaultAppearance.BorderWidth + "px solid black");
                        mapCanvas.Controls.Add(image);
                        break;
                    case MapObjectType.Point:
                        // Each item is followed by a comma, which is trimmed once at the end. When
                        // a type has no items, an empty declaration is registered.
                        points += GenerateJSPoint(mapEl) + ",";
                        break;
                    case MapObjectType.SimpleRectangle:
                    case MapObjectType.Ellipse:
                    case MapObjectType.Line_Vertical:
                    case MapObjectType.Line_Horizontal:
                        primitives += GeneratePrimitive(mapEl) + ",";
                        break;
                    case MapObjectType.Label_MeasurePointValue:
                        labels += GenerateLabel(mapEl) + ",";
                        break;
                }
            }

            ClientScript.RegisterArrayDeclaration("Points", points.TrimEnd(','));
            ClientScript.RegisterArrayDeclaration("Primitives", primitives.TrimEnd(','));
            ClientScript.RegisterArrayDeclaration("Labels", labels.TrimEnd(','));
        }

        /// <summary>Формирует строку кода на JavaScript для создания объекта class Point.</summary>
        /// <param name="mapEl">Элемент мнемосхемы MapElement.</param>
        private string GenerateJSPoint(MapElement mapEl)
        {
            // A point whose measure point cannot be resolved throws, which aborts building the
            // whole page.
            if (mapEl.MeasurePoint == null) throw new Exception(string.Format("Не найдена точка учета с указанным идентификатором: ID={0}.", mapEl.MeasurePointId));

            // The title is HTML-encoded before being placed inside single quotes in the generated
            // object literal.
            return "{" + string.Format("id:{0},tt:'{1}',tp:{2},st:{3},x:{4},y:{5}", mapEl.MeasurePointId, HttpUtility.HtmlEncode(mapEl.MeasurePoint.FullTitle), (byte)mapEl.MeasurePoint.Type, (byte)mapEl.MeasurePoint.State, mapEl.X, mapEl.Y) + "}";
        }

        /// <summary>Формирует строку кода на JavaScript для создания объекта class Primitive.</summary>
        /// <param name="mapEl">Элемент мнемосхемы MapElement.</param>
        private string GeneratePrimitive(MapElement mapEl)
        {
            return "{" + string.Format("tp:{0},x:{1},y:{2},dx:{3},dy:{4},fc:{5},bc:{6},bw:{7}", (byte)mapEl.Type, mapEl.X, mapEl.Y, mapEl.dX, mapEl.dY, mapEl.DefaultAppearance.FillColor, mapEl.DefaultAppearance.BorderColor, mapEl.DefaultAppearance.BorderWidth) + "}";
        }

        /// <summary>Формирует строку кода на JavaScript для создания объекта class Label.</summary>
        /// <param name="mapEl">Элемент мнемосхемы MapElement.</param>
        private string GenerateLabel(MapElement mapEl)
        {
            if (mapEl == null) throw new ArgumentNullException("mapEl");

            // When Text is null or empty, the label text stays empty and no data is read.
            string value = "";
            // Инициализация текста метки.
            if (mapEl.Text != null && mapEl.Text.Length > 0)
            {
                if (mapEl.MeasurePoint != null && mapEl.Parameter != null && mapEl.Parameter.Length > 0)
                {
                    value = mapEl.Text;

                    MeasurePointLastConsumptionRecord consumption = mapEl.MeasurePoint.Data.GetLastConsumption();
                    // Text is used as a composite format string with a {0} placeholder. "-" stands
                    // in when there is no measure point, no parameter, no last consumption or no
                    // value.
                    if (consumption == null) value = string.Format(mapEl.Text, "-");
                    else
                    {
                        // "DataDate" is handled separately because it names the record's
                        // timestamp, not a value read through GetValue.
                        if (mapEl.Parameter == "DataDate") value = string.Format(mapEl.Text, consumption.DateTime); // Дата и время последнего потребления.
                        else
                        {
                            try
                            {
                                double? dval = consumption.GetValue(mapEl.Parameter);
                                if (dval.HasValue) value = string.Format(mapEl.Text, dval);
                                else value = string.Format(mapEl.Text, "-");
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // An unknown parameter name makes GetValue throw
                                // ArgumentOutOfRangeException. The label then shows this marker
                                // instead of failing the page.
                                value = string.Format(mapEl.Text, "#ЗНАЧ!");
                            }
                        }
                    }
                }
                else value = string.Format(mapEl.Text, "-");
            }

            // The label id is the measure point id, the same id carried by
            // AjaxMeasurePointLastData. The raw template and parameter name are sent along with
            // the rendered text.
            return "{" + string.Format("id:{0},x:{1},y:{2},dx:{3},dy:{4},temtx:'{5}',par:'{6}',tx:'{7}',fc:{8},bc:{9},bw:{10},fnc:{11},fns:'{12}',ta:{13}",
                                mapEl.MeasurePointId, mapEl.X, mapEl.Y, mapEl.dX, mapEl.dY, HttpUtility.HtmlEncode(mapEl.Text), HttpUtility.HtmlEncode(mapEl.Parameter), HttpUtility.HtmlEncode(value),
                                mapEl.DefaultAppearance.FillColor, mapEl.DefaultAppearance.BorderColor, mapEl.DefaultAppearance.BorderWidth,
                                mapEl.DefaultAppearance.FontColor, mapEl.DefaultAppearance.FontSize, mapEl.DefaultAppearance.TextHAlignment) + "}";
        }

        #endregion
    }
}
