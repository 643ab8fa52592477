/*
 * Master page shared by the site's pages that checks access and builds the common page chrome on
 * each request. During Init it verifies that the process can list the system temp folder, signs
 * users in from a cookie where the page requires it, and sends tenant-office-only users to the
 * main page. During PreRender it fills the footer, head links and scripts, the main menu and
 * client-side constants. Head markup accumulates in the head literal, which the static
 * RegisterIncludeScript also reaches through the current page. Once the static IsTerminating flag
 * is set, both stages are skipped for the rest of the request.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using Rallatro.Reports;
using DevExpress.Web;
using Rallatro.Core;
using Rallatro.Administration;
using Rallatro.Networking;

#endregion

namespace Rallatro.Web.Client {
    /// <summary>
    ///     Мастер-страница.
    /// </summary>
    public class MainMaster :MasterPage {
        /// <summary>
        /// Per-request flag, read and written through the static IsTerminating property; each
        /// request gets a new master instance, so the flag starts false every time.
        /// </summary>
        private bool isTerminating;
        /// <summary>
        /// Filled on the first read of Notifications, so the server list is fetched at most once
        /// per master instance.
        /// </summary>
        private Notification[] notifications;
        /// <summary>
        /// Source name passed to every AppLogger call in this class.
        /// </summary>
        private static readonly String CLASS_NAME = typeof(MainMaster).FullName;

        /// <summary>
        /// Literal that collects link and script tags; each registration appends to its Text rather
        /// than replacing it.
        /// </summary>
        protected System.Web.UI.WebControls.Literal head;

        /// <summary>
        /// Форма страницы.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        /// <summary>
        /// Скрытый контент.
        /// </summary>
        protected System.Web.UI.WebControls.ContentPlaceHolder HiddenContent;

        /// <summary>
        /// Окно сообщений.
        /// </summary>
        public MessageWindow messageWindow;

        /// <summary>
        /// Окно отчета.
        /// </summary>
        public ReportWindow reportWindow;

        /// <summary>
        /// Контент вверху страницы.
        /// </summary>
        protected System.Web.UI.WebControls.ContentPlaceHolder OnTopContent;

        protected UserControl customHeader;
        /// <summary>
        /// Filled during PreRender by InitializeMainMenu; stays empty for anonymous users and for
        /// pages outside that method's list.
        /// </summary>
        protected ASPxMenu mainMenu;
        protected System.Web.UI.WebControls.ContentPlaceHolder MainContent;
        protected System.Web.UI.WebControls.ContentPlaceHolder RightColumnContent;
        protected System.Web.UI.WebControls.ContentPlaceHolder LeftColumnContent;
        protected System.Web.UI.WebControls.ContentPlaceHolder FullColumnContent;
        protected UserControl customLeftFooter;
        protected UserControl customCenterFooter;
        /// <summary>
        /// Receives the footer markup from SetCopyRight on every request that is not terminating.
        /// </summary>
        protected System.Web.UI.WebControls.Literal copyright;
        protected UserControl customRightFooter;

        /// <summary>
        /// Reaches the flag through the master of the page handling the current request, so static
        /// code can use it without a MainMaster reference. With no HTTP context, a handler that is
        /// not a Page, or a page without a master, the getter returns false and the setter does
        /// nothing.
        /// </summary>
        public static Boolean IsTerminating {
            get {
                if (HttpContext.Current != null && HttpContext.Current.CurrentHandler != null &&
                    HttpContext.Current.CurrentHandler is Page) {
                    var page = (Page)HttpContext.Current.CurrentHandler;
                    if (page.Master != null)
                        return ((MainMaster)page.Master).isTerminating;
                }
                return false;
            }
            set {
                if (HttpContext.Current != null && HttpContext.Current.CurrentHandler != null &&
                    HttpContext.Current.CurrentHandler is Page) {
                    var page = (Page)HttpContext.Current.CurrentHandler;
                    if (page.Master != null)
                        ((MainMaster)page.Master).isTerminating = value;
                }
            }
        }

        /// <summary>
        /// Оповещения.
        /// </summary>
        public Notification[] Notifications {
            get {
                if (notifications == null)
                    notifications = SessionContext.Server.Notifications.GetList();
                return notifications;
            }
        }

        /// <summary>
        /// Обработчик события инициализации страницы.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Init(Object sender, EventArgs e) {
            // Once the request is marked terminating, none of the checks below run.
            if (IsTerminating)
                return;

            // The running page type derives from its code-behind class, so BaseType is what
            // identifies the page; the error page is exempt from the temp-folder check.
            if (Page.GetType().BaseType != typeof(Error)) {
                var tempDir = Path.GetTempPath();
                //проверка есть ли права на чтение системной временной папки
                if (!CheckListDirectoryRigths(tempDir)) {
                    // The failure is always logged with the folder path; what the browser is shown
                    // depends on where the request came from.
                    AppLogger.LogError(
                        string.Format(
                            "Отсутствуют права на чтение содержимого системной временной папки. Для работы веб-интерфейса дайте следующие разрешения группе учетных записей IIS (IIS_IUSRS для IIS 7, IIS_WPG для IIS 6, учетной записи ASPNET для IIS 5) на системную папку \"{0}\": \"Содержание папки \\ Чтение данных\", \"Удаление\". Подробнее http://www.vendor.example/soft/manual/systemtempfolderaccessproblem.html .",
                            tempDir), CLASS_NAME);

                    // Only local requests get the detailed permission text with the folder path;
                    // remote requests get a generic message.
                    if (HttpContext.Current.Request != null && HttpContext.Current.Request.IsLocal)
                        Redirect.ToErrorPage(
                            string.Format(
                                    "Отсутствуют права на чтение содержимого системной временной папки.\r\n\r\nДля работы веб-интерфейса дайте следующие разрешения группе учетных записей IIS (IIS_IUSRS для IIS 7, IIS_WPG для IIS 6, учетной записи ASPNET для IIS 5) на системную папку \"{0}\":\r\n\"Содержание папки \\ Чтение данных\";\r\n \"Удаление\".\r\n\r\nПодробнее http://www.vendor.example/soft/manual/systemtempfolderaccessproblem.html",
                                tempDir));
                    else
                        Redirect.ToErrorPage(@"Произошла непредвиденная ошибка. Обратитесь за помощью к администратору.");

                    // Ends Init here, so no sign-in is attempted after the error redirect has been
                    // issued.
                    return;
                }
            }

            // The error, default, password-reset and account-recovery pages stay reachable without
            // a signed-in user; every other page attempts a cookie sign-in through Authorize.
            if (Page.GetType().BaseType != typeof(Error) && Page.GetType().BaseType != typeof(Default) && Page.GetType().BaseType != typeof(PasswordReset) && Page.GetType().BaseType != typeof(RecoverAccount))
                if (!Authorization.IsUserAuthorized)
                    Authorize();


            // Users limited to the tenant office may open only Totals and the same four open
            // pages; any other page sends them to the main page. This check runs after Authorize,
            // so a cookie sign-in made above is taken into account.
            if (Authorization.IsUserAuthorized && Authorization.User.TenantOfficeOnly  && Page.GetType().BaseType != typeof (Totals) && Page.GetType().BaseType != typeof (Error)  &&  Page.GetType().BaseType != typeof (Default) && Page.GetType().BaseType != typeof(PasswordReset) && Page.GetType().BaseType != typeof(RecoverAccount)) {

                Redirect.ToMainPage();
            }

        }
        /// <summary>
        /// Handles the PreRender event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_PreRender(Object sender, EventArgs e) {
            // Skipped entirely when the request is terminating; otherwise the menu reflects the
            // sign-in established during Init.
            if (IsTerminating)
                return;
            SetCopyRight();
            InitializePageHead();
            InitializeMainMenu();
            InitializeConfiguration();
            InitializeEnums();
        }        

        /// <summary>
        /// Проверяет, есть ли права на чтение содержимого папки.
        /// </summary>
        /// <param name="path">Путь к папке</param>
        /// <returns>False, если нет прав на чтение содержимого папки. True, если права есть.</returns>
        private Boolean CheckListDirectoryRigths(String path) {
            // Listing the files serves as the probe for read permission; only access-denied and
            // missing-folder errors count as failure, and any other exception passes to the
            // caller.
            try {
                Directory.GetFiles(path);
                return true;
            }
            catch (UnauthorizedAccessException) {
                return false;
            } catch (DirectoryNotFoundException) {
                return false;
            }
        }

        /// <summary>
        /// Установка содержимого футера.
        /// </summary>
        private void SetCopyRight() {
            // Fixed markup consisting of an inline style block and a centred footer div; the
            // literal renders it as markup.
            var text = @"<style type='text/css'>
								#footer_copyright
								{
									text-align: center;
									color: Gray;
									right: 0px;
									font-size: 0.9em;
									margin: 0 auto;
									font-family: sans-serif, 'Lucida Grande', 'Verdana', 'Arial', 'Helvetica';

									padding: 0;
									left: 0;
									right: 0;
									float: none;
									color: Black;
									background-color: #f0f0f0;	
									z-index: 100;
									display: block;
								}
							</style>
							
							<div id='footer_copyright'>
								сайт работает на <a href='http://www.vendor.example/soft/'>ресурс-монитор</a>
							</div>";

            copyright.Text = text;


        }
        /// <summary>
        /// Registers the include script.
        /// </summary>
        /// <param name="file">The file.</param>
        internal static void RegisterIncludeScript(String file) {
            // Finds the head literal through the current handler, so this works only while a page
            // whose master is a MainMaster is being processed.
            var head = ((MainMaster)((Page)HttpContext.Current.CurrentHandler).Master).head;
            // The build number is appended as a query value so the script URL changes with each
            // build; for example, with build 512, "/Include/Common.js" becomes
            // "/Include/Common.js?build=512". Calling twice with the same file adds two tags.
            head.Text += "<script src=\"" + file + "?build=" + RallatroInfo.LocalBuildNumber + "\" type=\"text/javascript\"></script>\n";
        }

        /// <summary>
        /// Initializes the page head.
        /// </summary>
        private void InitializePageHead() {
            // Style sheets are written first and then the scripts in the listed order, which is
            // the order the browser loads them.
            InitializeStyleSheet();
            RegisterIncludeScript("/Include/Common.js");
            RegisterIncludeScript("/Include/MessageWindow.js");
            RegisterIncludeScript("/Include/Images.js");
            RegisterIncludeScript("/Include/Utils.js");
            RegisterIncludeScript("/Include/DateUtils.js");
            RegisterIncludeScript("/Include/Cookies.js");
            RegisterIncludeScript("/Include/ReportWindow.js");
        }

        private void InitializeStyleSheet()
        {
            String css = "/Include/Site.css";
            // A Site.css placed in the Customization folder under the site root replaces the stock
            // style sheet; the same rule applies to IE.css below.
            String mycss = Path.Combine(Server.MapPath("~"), "Customization\\Site.css");
            if (File.Exists(mycss))
                css = "/Customization/Site.css";

            String IEcss = "/Include/IE.css";
            String myIEcss = Path.Combine(Server.MapPath("~"), "Customization\\IE.css");
            if (File.Exists(myIEcss))
                IEcss = "/Customization/IE.css";

            int build = Rallatro.Core.RallatroInfo.LocalBuildNumber;

            head.Text += "\n";
            head.Text += "<link href=\"" + css + "?buld=" + build + "\" rel=\"stylesheet\" type=\"text/css\" />\n";
            // Wrapped in a conditional comment, so only Internet Explorer 7 and older load this
            // sheet.
            head.Text += "<!--[if lte IE 7]><link href=\"" + IEcss + "?build=" + build + "\" rel=\"stylesheet\" type=\"text/css\" /><![endif]-->\n";
        }
        /// <summary>
        /// Initializes the configuration.
        /// </summary>
        private void InitializeConfiguration() {
            // Emits a client-side array named IntegratedMode whose element is the lower-cased
            // boolean, true or false.
            Page.ClientScript.RegisterArrayDeclaration("IntegratedMode", Configuration.IntegratedMode.ToString().ToLower());
        }
        /// <summary>
        /// Регистрация констант перечислений на клиенте
        /// </summary>
        private void InitializeEnums()
        {
            // Each enum becomes a global client object named after the enum's simple type name.
            RegisterEnum<ReportEntity>();
            RegisterEnum<ReportType>();
            RegisterEnum<AjaxErrorCode>();
            RegisterEnum<Rallatro.Data.DeviceDataType>();
            RegisterEnum<ObjectType>();
            RegisterEnum<MeasurePointState>();
        }
        /// <summary>
        /// Регистрация значений перечисления на клиенте
        /// </summary>
        /// <typeparam name="T">Перечисление</typeparam>
        private void RegisterEnum<T>()
        {
            var type = typeof(T);
            var enumerable = Enum.GetValues(type).Cast<T>();
            // Maps each member name to its integer value; for example, an enum with members A = 0
            // and B = 2 yields {"A":0,"B":2}, and the statement becomes TypeName={"A":0,"B":2};.
            var dictionary = enumerable.ToDictionary(e => e.ToString(), e => Convert.ToInt32(e));
            var jss = new JavaScriptSerializer();
            var json = jss.Serialize(dictionary);
            var statement = String.Format("{0}={1};", type.Name, json);
            // The key is the enum's full type name, so registering the same enum again on one page
            // is ignored by the script manager.
            ScriptManager.RegisterStartupScript(this, GetType(), type.ToString(), statement, true);
        }

        /// <summary>
        /// Initializes the main menu.
        /// </summary>
        private void InitializeMainMenu() {


            // The menu is built only for signed-in users on the pages listed below; on any other
            // page it stays empty.
            var page = (Page)HttpContext.Current.CurrentHandler;
            if (Authorization.IsUserAuthorized) {
                if (page.GetType().BaseType == typeof(MeasurePointList) ||
                    page.GetType().BaseType == typeof(NodeList) ||
                    page.GetType().BaseType == typeof(IncidentList)  ||
                    page.GetType().BaseType == typeof(LastConsumption) || 
                    page.GetType().BaseType == typeof(ConsumptionGraph) ||
                    page.GetType().BaseType == typeof(MeasurePointConsumptionGraph) ||
                    page.GetType().BaseType == typeof(ConsumptionTable) ||
                    page.GetType().BaseType == typeof(MeasurePointConsumptionTable) ||
                    page.GetType().BaseType == typeof(ConsumptionReport) ||
                    page.GetType().BaseType == typeof(Map) ||
                    page.GetType().BaseType == typeof(NodeCard) ||
                    page.GetType().BaseType == typeof(MeasurePointCard) ||
                    page.GetType().BaseType == typeof(IncidentCard) ||
                    page.GetType().BaseType == typeof(ElectricPower) ||
                    page.GetType().BaseType == typeof(DeviceEvents) ||
                    page.GetType().BaseType == typeof(AccountSettings) ||
                    page.GetType().BaseType == typeof (Totals)) 
                {

                    // The object, measuring point, incident, report and map items appear unless
                    // the user holds tenant-office accounting rights and the account is
                    // tenant-office only; such users see only notifications and settings.
                    if (!SessionContext.Server.IsPermissionGranted(AccessRight.TenantOfficeAccounting) || !SessionContext.Server.Accounts.Current.TenantOfficeOnly) 
                    {
                        mainMenu.Items.Add("Объекты учета", "NodeList", "/Images/home.png", "/Main/NodeList.aspx");
                        mainMenu.Items.Add("Точки учета", "MeasurePointList", "/Images/MeasurePoint32.png", "/Main/MeasurePointList.aspx");
                                                    
                        var incidentItem = new MenuItem("Нештатные ситуации" , "Incident", "/Images/incident32.png", "/Main/IncidentList.aspx");
                        // Items the user may not use are still added, but disabled rather than
                        // hidden.
                        incidentItem.Enabled = SessionContext.Server.IsOperationAllowed(OperationID.ViewIncidentList);
                        mainMenu.Items.Add(incidentItem);
                                                
                        var reportsItem = new MenuItem("Отчеты", "Report", "/Images/report32.png");
                        mainMenu.Items.Add(reportsItem);
                        var systemStateReportItem = reportsItem.Items.Add("Состояние системы", "SystemStateReport", "",
                                                                          "/Main/ConsumptionReport.aspx?ReportType=" +
                                                                          (int) ReportType.SystemStateReport);
                        systemStateReportItem.Image.IconID = "chart_chartyaxissettings_16x16";
                        // The system-state report needs both report-read permission and membership
                        // in the administrators group; the calibration report below needs only
                        // report-read.
                        systemStateReportItem.Enabled =
                            SessionContext.Server.IsPermissionGranted(AccessRight.ReportRead) &&
                            SessionContext.Server.Accounts.Current.IsMemberOf(SystemAccountGroup.Administrators);

                        var calibtationReportItem = reportsItem.Items.Add("Поверка средств измерений", "CalibrationReport");
                        calibtationReportItem.Image.IconID = "gauges_gaugestylerightquartercircular_16x16";
                        calibtationReportItem.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ReportRead);
                    
                        var mapItem = new MenuItem("Мнемосхемы" , "Map", "/Images/Map32.png", "/Main/Map.aspx");
                        mapItem.Enabled = SessionContext.Server.IsOperationAllowed(OperationID.Map_View);
                        mainMenu.Items.Add(mapItem);
                    }

                    var notificationsItem = new MenuItem("", "Notifications", "/Images/notification32.png");
                    notificationsItem.ToolTip = "Центр уведомлений";
                    var template = new MenuItem();
                    // The sub-item's template renders the notification bar control inside a
                    // fixed-width panel.
                    template.Template = new NotificationItemTemplate();
                    notificationsItem.Items.Add(template);
                    // The icon is produced by GetImage.aspx with the notification count as overlay
                    // text, so three notifications give overlaytext=3; reading Notifications here
                    // loads the list on first use.
                    notificationsItem.Image.Url = "/GetImage.aspx?image=notification32&overlaytext=" + Notifications.Length;
                    mainMenu.Items.Add(notificationsItem);


                    var settingsItem = new MenuItem("", "Settings", @"/Images/gear.png");
                    settingsItem.ToolTip = "Настройки";

                    // Only users with tenant-office accounting rights get the shortcut to the
                    // tenant office totals page.
                    if (SessionContext.Server.IsPermissionGranted(AccessRight.TenantOfficeAccounting)) {
                        settingsItem.Items.Add("Личный кабинет жильца", "TenantOffice", "/Images/id_cards16.png", "/TenantOffice/Totals.aspx");
                    }
                    
                    settingsItem.Items.Add("Настройки учетной записи", "Account", "", @"/AccountSettings.aspx");
                    // Exit has no navigation URL, unlike the other settings entries.
                    settingsItem.Items.Add("Выход", "Exit");
                    mainMenu.Items.Add(settingsItem);                                        

                    // Settings is always added last, so Count - 2 places notifications just before
                    // it: with the full menu of seven items it gets index 5, with the reduced menu
                    // of two items index 0.
                    mainMenu.Items.FindByName("Notifications").VisibleIndex = mainMenu.Items.Count - 2;
                }
            }
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        internal void Authorize() {
            // Sign-in from stored credentials: either the login succeeds and the method returns,
            // or the request ends in a redirect or the version-mismatch handler.
            var authorizationData = AuthorizationData.ReadFromCookie();

            // User name and password must each be 1 to 30 characters long; missing or out-of-range
            // cookie data skips the login attempt and goes straight to the redirect.
            if (authorizationData != null && authorizationData.UserName.Length > 0 && authorizationData.UserName.Length <= 30 && authorizationData.Password.Length > 0 && authorizationData.Password.Length <=30)
                try {
                    Authorization.Login(authorizationData.UserName, authorizationData.Password);
                    return;
                } catch (RallatroException e) {
                    // Connection, timeout and authorization failures are logged as warnings with
                    // session info and then fall through to the redirect below.
                    AppLogger.LogWarning("Произошла ошибка соединения.\n\n" + WebContext.GetSessionInfo() + "\n\n" + e.Message, CLASS_NAME);
                } catch (ServerConnectionException e) {
                    AppLogger.LogWarning("Произошла ошибка соединения.\n\n" + WebContext.GetSessionInfo() + "\n\n" + e.Message, CLASS_NAME);
                } catch (RequestTimeoutException e) {
                    AppLogger.LogWarning("Произошла ошибка соединения.\n\n" + WebContext.GetSessionInfo() + "\n\n" + e.Message, CLASS_NAME);
                } catch (AuthorizationFailedException e) {
                    AppLogger.LogWarning("Произошла ошибка соединения.\n\n" + WebContext.GetSessionInfo() + "\n\n" + e.Message, CLASS_NAME);
                } catch (VersionMismatchException exception) {
                    // A version mismatch goes to the shared handler, and the method returns
                    // without redirecting to the login page.
                    WebExceptionHandler.HandleVersionMismatchException(exception);
                    return;
                }

            // The current raw URL is URL-encoded into ReturnUrl, and NoAutoLogin=1 is added to the
            // login page address.
            var urlPath = System.Web.HttpContext.Current.Server.UrlEncode(System.Web.HttpContext.Current.Request.RawUrl);  
            Redirect.ToUrl("/Default.aspx?NoAutoLogin=1&ReturnUrl=" + urlPath); 
        }

        /// <summary>
        /// Вызывается при нажатии на один из пунктов основного Меню
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void mainMenu_ItemClick(object source, MenuItemEventArgs e) {
            // Whichever item raised the event, the user is logged out and sent to the login page
            // with NoAutoLogin=1.
            Authorization.Logout();
            Redirect.ToUrl("/Default.aspx?NoAutoLogin=1");
        }

        /// <summary>
        /// Public property separate from the local variable of the same name built in
        /// InitializeMainMenu; that method does not assign it.
        /// </summary>
        public MenuItem settingsItem { get; set; }
    }
}
