using System.Web;
using System.Web.UI;
using DevExpress.Web;

namespace Rallatro.Web
{
    /// <summary>Представляет класс для проверки ошибок страницы.</summary>
    internal class ExistControlChecker
    {
        private static readonly string CLASS_NAME = typeof(ExistControlChecker).FullName;

        /// <summary>Перенаправляет на страницу с ошибкой, если не найден необходимый элемент управления.</summary>
        /// <param name="page">Текущая страница.</param>
        /// <param name="controlIdList">Список идентификаторов проверяемых элементов.</param>
        /// <returns>true, проверка завершилась успешно, false, иначе.</returns>
        public static bool CheckExistAndRedirectToErrorPage(System.Web.UI.Page page, params string[] controlIdList)
        {
            // Outside a request there is no path to log or response to redirect, so the check
            // fails without looking at any control.
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
                return false;

            // Stops at the first missing id. An empty list always passes.
            foreach (string controlId in controlIdList)
            {
                if (FindControlRecursive(page, controlId) == null)
                {
                    string errorMessage = string.Format("Произошла ошибка разбора страницы \"{0}\". Элемент управления \"{1}\" не найден.", HttpContext.Current.Request.PhysicalPath, controlId);
                    AppLogger.LogError(errorMessage, CLASS_NAME);
                    // Only local requests see the full message with the physical path. Remote ones
                    // get the generic error page.
                    if (HttpContext.Current.Request.IsLocal) Redirect.ToErrorPage(errorMessage);
                    else Redirect.ToErrorPage();
                    return false;
                }
            }

            return true;
        }

        /// <summary>Рекурсивно ищет наличие элемента управления на странице.</summary>
        private static Control FindControlRecursive(Control root, string id)
        {
            // The root is compared first, and the search is depth-first with an ordinal,
            // case-sensitive match. A null id matches the first control that has no ID.
            if (root.ID == id)
            {
                return root;
            }

            foreach (Control ctrl in root.Controls)
            {
                Control foundCtrl = FindControlRecursive(ctrl, id);
                if (foundCtrl != null)
                {
                    return foundCtrl;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Конфигурация учетной записи клиента.
    /// </summary>
    internal class AccountConfiguration
    {
        /// <summary>
        /// Признак работы клиента в режиме одного окна.
        /// </summary>
        public bool OneWindowMode;
    }
}
