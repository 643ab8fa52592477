// Заменитель DevExpress.Web: списки выбора (ASPxComboBox — раскрывающийся список, ASPxListBox — список).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;

namespace DevExpress.Web
{
	/// <summary>
	/// Общая часть списков: элементы (хранятся в ViewState), выбранный индекс (приходит с обратной отправкой),
	/// заполнение из DataSource по TextField и ValueField. Выводится как select, значение варианта — индекс элемента.
	/// </summary>
	public abstract class ASPxListEdit : ASPxWebControl, IPostBackDataHandler
	{
		private static readonly object EventSelectedIndexChanged = new object();

		protected ASPxListEdit() : base(HtmlTextWriterTag.Select)
		{
			Items = new ListEditItemCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ListEditItemCollection Items { get; }

		/// <summary>Индекс выбранного элемента; -1 — ничего не выбрано.</summary>
		public int SelectedIndex
		{
			get { return (int?)ViewState["SelectedIndex"] ?? -1; }
			set { ViewState["SelectedIndex"] = value; }
		}

		public ListEditItem SelectedItem
		{
			get
			{
				var index = SelectedIndex;
				return index >= 0 && index < Items.Count ? Items[index] : null;
			}
		}

		/// <summary>Значение выбранного элемента; null, если ничего не выбрано.</summary>
		public object Value
		{
			// Value is read-only in this stub. In DevExpress, setting Value also selects the item
			// whose value matches it.
			get { return SelectedItem?.Value; }
		}

		public object DataSource { get; set; }

		/// <summary>Поле источника данных с текстом элемента.</summary>
		public string TextField
		{
			get { return (string)ViewState["TextField"] ?? ""; }
			set { ViewState["TextField"] = value; }
		}

		/// <summary>Поле источника данных со значением элемента (если не задано — значением служит текст).</summary>
		public string ValueField
		{
			get { return (string)ViewState["ValueField"] ?? ""; }
			set { ViewState["ValueField"] = value; }
		}

		public event EventHandler SelectedIndexChanged
		{
			add { Events.AddHandler(EventSelectedIndexChanged, value); }
			remove { Events.RemoveHandler(EventSelectedIndexChanged, value); }
		}

		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			((EventHandler)Events[EventSelectedIndexChanged])?.Invoke(this, e);
		}

		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);
			if (DataSource == null)
				return;
			var listSource = DataSource as IListSource;
			var data = listSource != null ? listSource.GetList() : (IEnumerable)DataSource;
			Items.Clear();
			foreach (var dataItem in data)
			{
				var text = TextField.Length > 0
					? Convert.ToString(DataBinder.Eval(dataItem, TextField), CultureInfo.CurrentCulture)
					: Convert.ToString(dataItem, CultureInfo.CurrentCulture);
				Items.Add(text, ValueField.Length > 0 ? DataBinder.Eval(dataItem, ValueField) : text);
			}
		}

		protected override object SaveViewState()
		{
			var baseState = base.SaveViewState();
			if (Items.Count == 0)
				return baseState;
			var items = new object[Items.Count * 2];
			for (int i = 0; i < Items.Count; i++)
			{
				items[2 * i] = Items[i].Text;
				items[2 * i + 1] = Items[i].Value;
			}
			return new Pair(baseState, items);
		}

		protected override void LoadViewState(object savedState)
		{
			var pair = savedState as Pair;
			if (pair == null)
			{
				base.LoadViewState(savedState);
				return;
			}
			base.LoadViewState(pair.First);
			var items = (object[])pair.Second;
			Items.Clear();
			for (int i = 0; i < items.Length; i += 2)
				Items.Add((string)items[i], items[i + 1]);
		}

		/// <summary>Размер списка (атрибут size); 0 — раскрывающийся список.</summary>
		internal abstract int ListSize { get; }

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (ListSize > 0)
				writer.AddAttribute(HtmlTextWriterAttribute.Size, ListSize.ToString(CultureInfo.InvariantCulture));
			if (IsEnabled && !ClientEnabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
		}

		/// <summary>Можно снять выбор: пустой вариант выводится и при выбранном элементе.</summary>
		public bool AllowNull
		{
			get { return (bool?)ViewState["AllowNull"] ?? false; }
			set { ViewState["AllowNull"] = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			if ((SelectedItem == null || AllowNull) && ListSize == 0)
				writer.Write("<option value=\"-1\"></option>");
			for (int i = 0; i < Items.Count; i++)
			{
				writer.Write("<option value=\"{0}\"{1}>", i.ToString(CultureInfo.InvariantCulture), i == SelectedIndex ? " selected=\"selected\"" : "");
				writer.WriteEncodedText(Items[i].Text);
				writer.Write("</option>");
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			int index;
			if (!int.TryParse(postCollection[postDataKey], NumberStyles.Integer, CultureInfo.InvariantCulture, out index)
				|| index == SelectedIndex)
				return false;
			SelectedIndex = index;
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			OnSelectedIndexChanged(EventArgs.Empty);
		}
	}

	/// <summary>Раскрывающийся список.</summary>
	public class ASPxComboBox : ASPxListEdit
	{
		internal override int ListSize
		{
			get { return 0; }
		}
	}

	/// <summary>Список с видимыми элементами.</summary>
	public class ASPxListBox : ASPxListEdit
	{
		internal override int ListSize
		{
			get { return Math.Max(2, Items.Count); }
		}
	}

	/// <summary>Элемент списка.</summary>
	public class ListEditItem
	{
		public ListEditItem() { }

		internal ListEditItem(string text, object value)
		{
			Text = text;
			Value = value;
		}

		internal ListEditItemCollection Collection { get; set; }

		public string Text { get; set; } = "";

		public object Value { get; set; }

		public bool Selected
		{
			get { return Collection != null && Collection.Owner.SelectedIndex == Collection.IndexOf(this); }
			set
			{
				if (Collection == null)
					return;
				if (value)
					Collection.Owner.SelectedIndex = Collection.IndexOf(this);
				else if (Selected)
					Collection.Owner.SelectedIndex = -1;
			}
		}
	}

	/// <summary>Элементы списка.</summary>
	public class ListEditItemCollection : Collection<ListEditItem>
	{
		internal ListEditItemCollection(ASPxListEdit owner)
		{
			Owner = owner;
		}

		internal ASPxListEdit Owner { get; }

		public ListEditItem Add(string text)
		{
			return Add(text, text);
		}

		public ListEditItem Add(string text, object value)
		{
			var item = new ListEditItem(text, value);
			Add(item);
			return item;
		}

		protected override void InsertItem(int index, ListEditItem item)
		{
			base.InsertItem(index, item);
			item.Collection = this;
		}

		protected override void SetItem(int index, ListEditItem item)
		{
			base.SetItem(index, item);
			item.Collection = this;
		}
	}
}
