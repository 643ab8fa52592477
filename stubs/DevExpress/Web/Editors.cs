// Заменитель DevExpress.Web: простые редакторы (надпись, рисунок, поле ввода, флажок, переключатель, кнопка, дата, капча).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
	/// <summary>Надпись: span с закодированным текстом.</summary>
	public class ASPxLabel : ASPxWebControl
	{
		public ASPxLabel() : base(HtmlTextWriterTag.Span) { }

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.WriteEncodedText(Text);
		}
	}

	/// <summary>Рисунок: img.</summary>
	public class ASPxImage : ASPxWebControl
	{
		public ASPxImage() : base(HtmlTextWriterTag.Img) { }

		public string ImageUrl
		{
			get { return (string)ViewState["ImageUrl"] ?? ""; }
			set { ViewState["ImageUrl"] = value; }
		}

		public string AlternateText
		{
			get { return (string)ViewState["AlternateText"] ?? ""; }
			set { ViewState["AlternateText"] = value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (ImageUrl.Length > 0)
				writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(ImageUrl));
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, AlternateText);
		}
	}

	/// <summary>Рисунок из массива байтов: img с адресом data:.</summary>
	public class ASPxBinaryImage : ASPxWebControl
	{
		public ASPxBinaryImage() : base(HtmlTextWriterTag.Img) { }

		public byte[] ContentBytes
		{
			get { return (byte[])ViewState["ContentBytes"]; }
			set { ViewState["ContentBytes"] = value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			var bytes = ContentBytes;
			if (bytes != null && bytes.Length > 0)
				writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:" + GetMimeType(bytes) + ";base64," + Convert.ToBase64String(bytes));
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
		}

		private static string GetMimeType(byte[] bytes)
		{
			if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
				return "image/png";
			if (bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8)
				return "image/jpeg";
			if (bytes.Length > 3 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
				return "image/gif";
			if (bytes.Length > 1 && bytes[0] == 'B' && bytes[1] == 'M')
				return "image/bmp";
			return "image/svg+xml";
		}
	}

	/// <summary>Поле ввода: input type=text или password; введенное значение попадает в Text.</summary>
	public class ASPxTextBox : ASPxWebControl, IPostBackDataHandler
	{
		public ASPxTextBox() : base(HtmlTextWriterTag.Input) { }

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>Введенное значение, каким его пропускает маска; null, если поле пусто.</summary>
		public object Value
		{
			get
			{
				var text = MaskSettings.Apply(Text);
				return text.Length == 0 ? null : text;
			}
		}

		/// <summary>Поле пароля: значение не выводится в страницу и не хранится в ViewState.</summary>
		public bool Password
		{
			get { return (bool?)ViewState["Password"] ?? false; }
			set { ViewState["Password"] = value; }
		}

		public HorizontalAlign HorizontalAlign
		{
			get { return (HorizontalAlign?)ViewState["HorizontalAlign"] ?? HorizontalAlign.NotSet; }
			set { ViewState["HorizontalAlign"] = value; }
		}

		public MaskSettings MaskSettings { get; } = new MaskSettings();

		public ValidationSettings ValidationSettings { get; } = new ValidationSettings();

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Type, Password ? "password" : "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (!Password)
				writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			if (HorizontalAlign != HorizontalAlign.NotSet)
				writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, HorizontalAlign.ToString().ToLowerInvariant());
			if (IsEnabled && !ClientEnabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
		}

		protected override object SaveViewState()
		{
			if (Password)
				ViewState.Remove("Text");
			return base.SaveViewState();
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			var posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			Text = posted;
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() { }
	}

	/// <summary>Маска ввода.</summary>
	public class MaskSettings
	{
		/// <summary>Числовая маска вида &lt;0..9999999g&gt;.&lt;0..999&gt;: наибольшие целая и дробная части.</summary>
		private static readonly Regex Numeric = new Regex("^<0\\.\\.(9+)g?>\\.<0\\.\\.(9+)>$");

		public string Mask { get; set; } = "";

		/// <summary>
		/// Текст, который пропускает маска: у числовой маски — цифры целой и дробной частей в пределах маски
		/// и один десятичный разделитель ("." или ","), записанный разделителем текущей культуры.
		/// </summary>
		internal string Apply(string text)
		{
			var match = Numeric.Match(Mask);
			// Only the numeric range form is recognised, and any other mask returns the text
			// unchanged. Nothing limits typing in the browser either, whereas DevExpress masks
			// handle many other patterns and act while the user types.
			if (!match.Success)
				return text;
			int separator = text.IndexOfAny(new[] { '.', ',' });
			string integer = Digits(separator < 0 ? text : text.Substring(0, separator), match.Groups[1].Length);
			string fraction = separator < 0 ? "" : Digits(text.Substring(separator + 1), match.Groups[2].Length);
			return fraction.Length == 0 ? integer : integer + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + fraction;
		}

		private static string Digits(string text, int length)
		{
			var digits = new string(text.Where(char.IsDigit).ToArray());
			return digits.Length > length ? digits.Substring(0, length) : digits;
		}
	}

	/// <summary>Настройки проверки ввода.</summary>
	public class ValidationSettings
	{
		/// <summary>
		/// These settings are stored but never used to check input here, unlike in DevExpress
		/// editors.
		/// </summary>
		public Display Display { get; set; }
	}

	/// <summary>Способ показа ошибки проверки ввода.</summary>
	public enum Display
	{
		/// <summary>
		/// Only None is defined here; DevExpress also has Static and Dynamic.
		/// </summary>
		None
	}

	/// <summary>Флажок: input type=checkbox с подписью; отмеченное состояние приходит с обратной отправкой.</summary>
	public class ASPxCheckBox : ASPxWebControl, IPostBackDataHandler
	{
		public ASPxCheckBox() : base(HtmlTextWriterTag.Span) { }

		public bool Checked
		{
			get { return (bool?)ViewState["Checked"] ?? false; }
			set { ViewState["Checked"] = value; }
		}

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		internal virtual string InputType
		{
			get { return "checkbox"; }
		}

		internal virtual string InputName
		{
			get { return UniqueID; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null && IsInputEnabled)
				Page.RegisterRequiresPostBack(this);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			var inputId = ClientID + "_I";
			writer.AddAttribute(HtmlTextWriterAttribute.Type, InputType);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, inputId);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, InputName);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, UniqueID);
			if (Checked)
				writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
			if (!IsInputEnabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (Text.Length > 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.For, inputId);
				writer.RenderBeginTag(HtmlTextWriterTag.Label);
				writer.WriteEncodedText(Text);
				writer.RenderEndTag();
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			Checked = postCollection[InputName] == UniqueID;
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() { }
	}

	/// <summary>Переключатель: input type=radio; переключатели с одним GroupName в одном контейнере исключают друг друга.</summary>
	public class ASPxRadioButton : ASPxCheckBox
	{
		public string GroupName
		{
			get { return (string)ViewState["GroupName"] ?? ""; }
			set { ViewState["GroupName"] = value; }
		}

		internal override string InputType
		{
			get { return "radio"; }
		}

		internal override string InputName
		{
			get
			{
				if (GroupName.Length == 0)
					return UniqueID;
				return NamingContainer == null || NamingContainer is Page
					? GroupName
					: NamingContainer.UniqueID + IdSeparator + GroupName;
			}
		}
	}

	/// <summary>Кнопка: input type=submit; нажатие вызывает Click.</summary>
	public class ASPxButton : ASPxWebControl, IPostBackEventHandler
	{
		private static readonly object EventClick = new object();

		public ASPxButton() : base(HtmlTextWriterTag.Input) { }

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		public event EventHandler Click
		{
			add { Events.AddHandler(EventClick, value); }
			remove { Events.RemoveHandler(EventClick, value); }
		}

		protected virtual void OnClick(EventArgs e)
		{
			((EventHandler)Events[EventClick])?.Invoke(this, e);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			if (IsEnabled && !ClientEnabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (IsEnabled)
				OnClick(EventArgs.Empty);
		}
	}

	/// <summary>Поле даты: input type=date, значение в Date (без даты — DateTime.MinValue).</summary>
	public class ASPxDateEdit : ASPxWebControl, IPostBackDataHandler
	{
		private const string DateFormat = "yyyy-MM-dd";

		public ASPxDateEdit() : base(HtmlTextWriterTag.Input) { }

		public DateTime Date
		{
			get { return (DateTime?)ViewState["Date"] ?? DateTime.MinValue; }
			set { ViewState["Date"] = value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			// A native browser date input takes the place of the DevExpress drop-down calendar.
			// The posted value must be yyyy-MM-dd, and any text that does not parse becomes
			// DateTime.MinValue, the same value that means no date.
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Date == DateTime.MinValue ? "" : Date.ToString(DateFormat, CultureInfo.InvariantCulture));
			if (IsEnabled && !ClientEnabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			var posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			DateTime date;
			Date = DateTime.TryParseExact(posted.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
				? date
				: DateTime.MinValue;
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() { }
	}

	/// <summary>Капча: показывает случайный код текстом и проверяет введенный.</summary>
	public class ASPxCaptcha : ASPxWebControl, IPostBackDataHandler
	{
		private const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		private string enteredCode;
		private bool? isValid;

		private string SessionKey
		{
			get { return "DevExpress.Web.ASPxCaptcha:" + UniqueID; }
		}

		/// <summary>Совпадает ли введенный код с показанным (проверка одноразовая: код затем меняется).</summary>
		public bool IsValid
		{
			get
			{
				if (isValid == null)
				{
					var session = HttpContext.Current.Session;
					var code = (string)session[SessionKey];
					session.Remove(SessionKey);
					isValid = code != null && enteredCode != null
						&& string.Equals(code, enteredCode.Trim(), StringComparison.OrdinalIgnoreCase);
				}
				return isValid.Value;
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			var random = new Random(Guid.NewGuid().GetHashCode());
			var code = new char[5];
			for (int i = 0; i < code.Length; i++)
				code[i] = CodeChars[random.Next(CodeChars.Length)];
			HttpContext.Current.Session[SessionKey] = new string(code);

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxca-code");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			// The code is written into the page as plain text, whereas the DevExpress captcha
			// shows it as a generated picture.
			writer.Write(new string(code));
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_I");
			writer.AddAttribute(HtmlTextWriterAttribute.AutoComplete, "off");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (isValid == false)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxca-error");
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				writer.WriteEncodedText("Код введен неверно.");
				writer.RenderEndTag();
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			enteredCode = postCollection[postDataKey];
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() { }
	}
}
