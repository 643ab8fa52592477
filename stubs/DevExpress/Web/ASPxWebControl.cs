// Заменитель DevExpress.Web: базовый класс элементов управления ASPx*, рамки и отступы.
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
	/// <summary>
	/// Базовый элемент управления ASPx*: обычный WebControl с клиентским объектом
	/// (элемент страницы, доступный по ClientInstanceName, со свойствами JSProperties).
	/// </summary>
	public class ASPxWebControl : WebControl, INamingContainer
	{
		public ASPxWebControl() : base(HtmlTextWriterTag.Div) { }

		protected ASPxWebControl(HtmlTextWriterTag tag) : base(tag) { }

		/// <summary>Имя глобальной переменной скрипта, ссылающейся на элемент.</summary>
		public string ClientInstanceName
		{
			get { return (string)ViewState["ClientInstanceName"] ?? ""; }
			set { ViewState["ClientInstanceName"] = value; }
		}

		/// <summary>Видимость элемента на клиенте (false — выводится с display:none).</summary>
		public bool ClientVisible
		{
			get { return (bool?)ViewState["ClientVisible"] ?? true; }
			set { ViewState["ClientVisible"] = value; }
		}

		/// <summary>Доступность элемента на клиенте (false — выводится с атрибутом disabled).</summary>
		public bool ClientEnabled
		{
			get { return (bool?)ViewState["ClientEnabled"] ?? true; }
			set { ViewState["ClientEnabled"] = value; }
		}

		/// <summary>Свойства клиентского объекта: выводятся скриптом как &lt;имя&gt;.cpX = значение.</summary>
		public Dictionary<string, object> JSProperties { get; } = new Dictionary<string, object>();

		public Border Border { get; } = new Border();

		public Border BorderTop { get; } = new Border();

		public Border BorderBottom { get; } = new Border();

		/// <summary>Перенаправляет браузер на адрес (обратный вызов здесь — обычная обратная отправка).</summary>
		public static void RedirectOnCallback(string url)
		{
			HttpContext.Current.Response.Redirect(url, false);
		}

		/// <summary>Доступен ли элемент для ввода (и на сервере, и на клиенте).</summary>
		protected bool IsInputEnabled
		{
			get { return IsEnabled && ClientEnabled; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			if (ID == null)
				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			base.AddAttributesToRender(writer);
			if (!ClientVisible)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			if (!Border.BorderWidth.IsEmpty)
				writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, Border.BorderWidth.ToString());
			if (!BorderTop.BorderWidth.IsEmpty)
				writer.AddStyleAttribute("border-top-width", BorderTop.BorderWidth.ToString());
			if (!BorderBottom.BorderWidth.IsEmpty)
				writer.AddStyleAttribute("border-bottom-width", BorderBottom.BorderWidth.ToString());
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			RenderClientObject(writer);
		}

		/// <summary>Выводит скрипт, связывающий элемент страницы с ClientInstanceName и JSProperties.</summary>
		protected void RenderClientObject(HtmlTextWriter writer)
		{
			if (ClientInstanceName.Length == 0 && JSProperties.Count == 0)
				return;
			var serializer = new JavaScriptSerializer();
			var name = ClientInstanceName.Length > 0 ? ClientInstanceName : ClientID;
			writer.Write("<script type=\"text/javascript\">(function(){var o=document.getElementById(");
			writer.Write(serializer.Serialize(ClientID));
			writer.Write(");if(!o)return;window[");
			writer.Write(serializer.Serialize(name));
			writer.Write("]=o;");
			foreach (var property in JSProperties)
				writer.Write("o[{0}]={1};", serializer.Serialize(property.Key), serializer.Serialize(property.Value));
			writer.Write("})();</script>");
		}
	}

	/// <summary>Рамка элемента.</summary>
	public class Border
	{
		public Unit BorderWidth { get; set; }
	}

	/// <summary>Внутренние отступы.</summary>
	public class Paddings
	{
		internal Paddings() { }

		public Paddings(Unit paddingLeft, Unit paddingTop, Unit paddingRight, Unit paddingBottom)
		{
			left = paddingLeft;
			top = paddingTop;
			right = paddingRight;
			bottom = paddingBottom;
		}

		private Unit left, top, right, bottom;

		/// <summary>Одинаковый отступ со всех сторон.</summary>
		public Unit Padding
		{
			get { return left == top && top == right && right == bottom ? left : Unit.Empty; }
			set { left = top = right = bottom = value; }
		}

		public void CopyFrom(Paddings paddings)
		{
			left = paddings.left;
			top = paddings.top;
			right = paddings.right;
			bottom = paddings.bottom;
		}

		/// <summary>Добавляет заданные отступы в стиль выводимого элемента.</summary>
		internal void AddToRender(HtmlTextWriter writer)
		{
			if (!left.IsEmpty) writer.AddStyleAttribute("padding-left", left.ToString());
			if (!top.IsEmpty) writer.AddStyleAttribute("padding-top", top.ToString());
			if (!right.IsEmpty) writer.AddStyleAttribute("padding-right", right.ToString());
			if (!bottom.IsEmpty) writer.AddStyleAttribute("padding-bottom", bottom.ToString());
		}
	}
}
