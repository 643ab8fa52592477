// Заменитель DevExpress.Web: контейнеры (панель, панель с заголовком, всплывающее окно, форма с разметкой).
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
	/// <summary>Панель: div с вложенными элементами.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class ASPxPanel : ASPxWebControl
	{
	}

	/// <summary>Панель ожидания: скрытый div, который показывают скрипты страницы.</summary>
	public class ASPxLoadingPanel : ASPxWebControl
	{
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
		}
	}

	/// <summary>Панель с заголовком: div с заголовком HeaderText и содержимым.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class ASPxRoundPanel : ASPxWebControl
	{
		public string HeaderText
		{
			get { return (string)ViewState["HeaderText"] ?? ""; }
			set { ViewState["HeaderText"] = value; }
		}

		public Style HeaderStyle { get; } = new Style();

		public Paddings ContentPaddings { get; } = new Paddings();

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, ("dxrp-header " + HeaderStyle.CssClass).Trim());
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.WriteEncodedText(HeaderText);
			writer.RenderEndTag();
			ContentPaddings.AddToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxrp-content");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			base.RenderContents(writer);
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// Всплывающее окно: div с заголовком и содержимым, скрытый, если не задан ShowOnPageLoad.
	/// Скрытое поле хранит, открыто ли окно на клиенте, и возвращает это в ShowOnPageLoad при обратной отправке.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class ASPxPopupControl : ASPxWebControl, IPostBackDataHandler
	{
		public string HeaderText
		{
			get { return (string)ViewState["HeaderText"] ?? ""; }
			set { ViewState["HeaderText"] = value; }
		}

		public CloseAction CloseAction
		{
			get { return (CloseAction?)ViewState["CloseAction"] ?? CloseAction.CloseButton; }
			set { ViewState["CloseAction"] = value; }
		}

		public bool ShowCloseButton
		{
			get { return (bool?)ViewState["ShowCloseButton"] ?? true; }
			set { ViewState["ShowCloseButton"] = value; }
		}

		/// <summary>Показать окно при загрузке страницы.</summary>
		public bool ShowOnPageLoad
		{
			get { return (bool?)ViewState["ShowOnPageLoad"] ?? false; }
			set { ViewState["ShowOnPageLoad"] = value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (!ShowOnPageLoad && ClientVisible)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			var stateId = ClientID + "_S";
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, stateId);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, ShowOnPageLoad ? "1" : "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxpc-window");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxpc-header");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.WriteEncodedText(HeaderText);
			if (ShowCloseButton && CloseAction != CloseAction.None)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxpc-close");
				writer.AddAttribute(HtmlTextWriterAttribute.Title, "Закрыть");
				// The close link hides the div directly and writes 0 into the hidden field. The
				// client object here is the bare page element, so it has no Show or Hide methods,
				// unlike the client object of the DevExpress popup.
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format(
					"document.getElementById('{0}').style.display='none';document.getElementById('{1}').value='0';return false;",
					ClientID, stateId));
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write("&times;");
				writer.RenderEndTag();
			}
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxpc-content");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			base.RenderContents(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			var posted = postCollection[postDataKey];
			if (posted != null)
				ShowOnPageLoad = posted == "1";
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() { }
	}

	/// <summary>Чем закрывается всплывающее окно.</summary>
	public enum CloseAction
	{
		/// <summary>
		/// Only CloseButton and None are defined here; the DevExpress enumeration also has
		/// OuterMouseClick and MouseOut.
		/// </summary>
		CloseButton,
		None
	}

	/// <summary>Форма с разметкой: div с вложенными элементами.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class ASPxFormLayout : ASPxWebControl
	{
	}

	/// <summary>Контейнер элементов внутри пункта формы ASPxFormLayout.</summary>
	public class LayoutItemNestedControlContainer : Panel
	{
	}
}
