/*
 * Page base class whose lifecycle overrides all check Client.MainMaster.IsTerminating first. When
 * it is true, they return without calling the base implementation, so init, load, load-complete,
 * postback handling, pre-render, render and unload are all skipped for the request.
 */
using System;
using System.Web.UI;

namespace Rallatro.Web
{
    public class BasePage : System.Web.UI.Page
    {
        protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument)
        {
            if (Client.MainMaster.IsTerminating)
                return;
            base.RaisePostBackEvent(sourceControl, eventArgument);
        }
        /// <summary>
        /// Returning before base.Render means no page markup is written to the response.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (Client.MainMaster.IsTerminating)
                return;
            base.Render(writer);
        }
        protected override void OnLoadComplete(EventArgs e)
        {
            if (Client.MainMaster.IsTerminating)
                return;
            base.OnLoadComplete(e);
        }
        protected override void OnLoad(EventArgs e)
        {
            if (Client.MainMaster.IsTerminating)
                return;
            base.OnLoad(e);
        }
        /// <summary>
        /// Skipping base.OnInit also keeps the page's Init event handlers from being raised, and
        /// OnLoad does the same for Load handlers.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (Client.MainMaster.IsTerminating)
                return;
            base.OnInit(e);
        }
        protected override void OnPreRender(EventArgs e)
        {
            if (Client.MainMaster.IsTerminating)
                return;
            base.OnPreRender(e);
        }
        protected override void OnUnload(EventArgs e)
        {
            if (Client.MainMaster.IsTerminating)
                return;

            base.OnUnload(e);
        }
    }
}
