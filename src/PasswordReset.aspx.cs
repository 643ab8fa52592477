using System;

namespace Rallatro.Web
{
    /// <summary>Страница сброса пароля.</summary>
    public partial class PasswordReset : BasePage
    {
    }
}
