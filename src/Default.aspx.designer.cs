namespace Rallatro.Web
{
	public partial class Default
	{
		protected global::System.Web.UI.UserControl customLogin;
	}
}
