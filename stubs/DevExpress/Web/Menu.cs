// Заменитель DevExpress.Web: меню (ASPxMenu, всплывающее ASPxPopupMenu) и его пункты.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Web.UI;

namespace DevExpress.Web
{
	/// <summary>
	/// Меню: список ul пунктов (подпункты — вложенный ul). Пункт с NavigateUrl — ссылка на адрес; пункт без адреса
	/// и без подпунктов вызывает обратную отправку и событие ItemClick (пункт становится выбранным, если AllowSelectItem).
	/// Шаблон пункта выводится внутри пункта. Пункты, добавленные кодом, хранятся в ViewState.
	/// </summary>
	public class ASPxMenu : ASPxWebControl, IPostBackEventHandler
	{
		private static readonly object EventItemClick = new object();
		private int itemsVersion;
		private int templatesVersion = -1;
		private string pendingClickPath;

		public ASPxMenu()
		{
			Items = new MenuItemCollection(this, null);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public MenuItemCollection Items { get; }

		/// <summary>Пункт, по которому щелкнули, становится выбранным.</summary>
		public bool AllowSelectItem
		{
			get { return (bool?)ViewState["AllowSelectItem"] ?? false; }
			set { ViewState["AllowSelectItem"] = value; }
		}

		public MenuItem SelectedItem
		{
			get { return Items.Flatten().FirstOrDefault(item => item.Selected); }
		}

		public event MenuItemEventHandler ItemClick
		{
			add { Events.AddHandler(EventItemClick, value); }
			remove { Events.RemoveHandler(EventItemClick, value); }
		}

		protected virtual void OnItemClick(MenuItemEventArgs e)
		{
			((MenuItemEventHandler)Events[EventItemClick])?.Invoke(this, e);
		}

		internal void ItemsChanged()
		{
			itemsVersion++;
		}

		internal void ClearSelection()
		{
			foreach (var item in Items.Flatten())
				item.SetSelected(false);
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			foreach (var item in Items.Flatten())
			{
				item.TemplateContainer = null;
				if (item.Template == null)
					continue;
				var container = new MenuItemTemplateContainer();
				item.Template.InstantiateIn(container);
				Controls.Add(container);
				item.TemplateContainer = container;
			}
			templatesVersion = itemsVersion;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (templatesVersion != itemsVersion)
			{
				ChildControlsCreated = false;
				EnsureChildControls();
			}
			if (pendingClickPath != null)
			{
				var path = pendingClickPath;
				pendingClickPath = null;
				var item = Items.FindByPath(path);
				if (item != null)
					ClickItem(item);
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			var item = Items.FindByPath(eventArgument);
			if (item == null)
				pendingClickPath = eventArgument;
			else
				ClickItem(item);
		}

		private void ClickItem(MenuItem item)
		{
			if (!item.Enabled)
				return;
			if (AllowSelectItem)
				item.Selected = true;
			OnItemClick(new MenuItemEventArgs(item));
		}

		protected override object SaveViewState()
		{
			var baseState = base.SaveViewState();
			return Items.Count == 0 ? baseState : new Pair(baseState, Items.SaveState());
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
			Items.LoadState((object[])pair.Second);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderItems(writer, Items, "");
		}

		private void RenderItems(HtmlTextWriter writer, MenuItemCollection items, string parentPath)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxm-items");
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				var path = parentPath + i.ToString(CultureInfo.InvariantCulture);
				var css = "dxm-item" + (item.Selected ? " dxm-selected" : "") + (item.Enabled ? "" : " dxm-disabled");
				writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
				writer.AddAttribute("data-name", item.Name);
				if (item.ToolTip.Length > 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ToolTip);
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (item.Text.Length > 0 || item.Image.Url.Length > 0)
				{
					// Every enabled leaf item without a NavigateUrl gets a postback link, so in
					// this stub a click always reaches the server and raises ItemClick; in
					// DevExpress ASPxMenu the server-side ItemClick needs AutoPostBack or a client
					// ItemClick handler that asks for server processing, and otherwise the click
					// stays in the browser.
					if (item.Enabled && (item.NavigateUrl.Length > 0 || item.Items.Count == 0))
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Href, item.NavigateUrl.Length > 0
							? ResolveClientUrl(item.NavigateUrl)
							: Page.ClientScript.GetPostBackClientHyperlink(this, path));
						writer.RenderBeginTag(HtmlTextWriterTag.A);
					}
					else
						writer.RenderBeginTag(HtmlTextWriterTag.Span);
					if (item.Image.Url.Length > 0)
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(item.Image.Url));
						writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
						writer.RenderBeginTag(HtmlTextWriterTag.Img);
						writer.RenderEndTag();
					}
					if (item.Text.Length > 0)
					{
						writer.RenderBeginTag(HtmlTextWriterTag.Span);
						writer.WriteEncodedText(item.Text);
						writer.RenderEndTag();
					}
					writer.RenderEndTag();
				}
				item.TemplateContainer?.RenderControl(writer);
				// Submenus are written as nested lists inside the parent item and are not hidden
				// by this stub, so all levels appear at once unless page styles hide them;
				// DevExpress ASPxMenu opens a submenu as a popup when its parent item is hovered
				// or clicked.
				if (item.Items.Count > 0)
					RenderItems(writer, item.Items, path + ".");
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}

	/// <summary>Всплывающее меню: то же меню, скрытое до показа скриптом страницы.</summary>
	public class ASPxPopupMenu : ASPxMenu
	{
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (ClientVisible)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
		}
	}

	/// <summary>Пункт меню.</summary>
	[ParseChildren(true)]
	public class MenuItem
	{
		private bool selected;

		public MenuItem()
		{
			Items = new MenuItemCollection(null, this);
		}

		public MenuItem(string text, string name, string imageUrl) : this(text, name, imageUrl, "") { }

		public MenuItem(string text, string name, string imageUrl, string navigateUrl) : this()
		{
			Text = text;
			Name = name;
			Image.Url = imageUrl;
			NavigateUrl = navigateUrl;
		}

		internal MenuItemCollection Collection { get; set; }

		internal Control TemplateContainer { get; set; }

		public string Text { get; set; } = "";

		public string Name { get; set; } = "";

		public string NavigateUrl { get; set; } = "";

		public string ToolTip { get; set; } = "";

		public bool Enabled { get; set; } = true;

		public ItemImageProperties Image { get; } = new ItemImageProperties();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public MenuItemCollection Items { get; }

		private ITemplate template;

		/// <summary>Шаблон содержимого пункта.</summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(MenuItemTemplateContainer))]
		public ITemplate Template
		{
			get { return template; }
			set
			{
				template = value;
				Collection?.Menu?.ItemsChanged();
			}
		}

		/// <summary>Выбран ли пункт (в меню выбран не больше чем один пункт).</summary>
		public bool Selected
		{
			get { return selected; }
			set
			{
				if (value)
					Collection?.Menu?.ClearSelection();
				selected = value;
			}
		}

		internal void SetSelected(bool value)
		{
			selected = value;
		}

		/// <summary>Место пункта среди пунктов того же уровня.</summary>
		public int VisibleIndex
		{
			get { return Collection == null ? -1 : Collection.IndexOf(this); }
			set
			{
				var collection = Collection;
				if (collection == null)
					return;
				collection.Remove(this);
				collection.Insert(Math.Max(0, Math.Min(value, collection.Count)), this);
			}
		}
	}

	/// <summary>Пункты меню одного уровня.</summary>
	public class MenuItemCollection : Collection<MenuItem>
	{
		private readonly ASPxMenu menu;
		private readonly MenuItem parent;

		internal MenuItemCollection(ASPxMenu menu, MenuItem parent)
		{
			this.menu = menu;
			this.parent = parent;
		}

		internal ASPxMenu Menu
		{
			get { return menu ?? parent?.Collection?.Menu; }
		}

		public MenuItem Add(string text, string name)
		{
			return Add(text, name, "", "");
		}

		public MenuItem Add(string text, string name, string imageUrl, string navigateUrl)
		{
			var item = new MenuItem(text, name, imageUrl, navigateUrl);
			Add(item);
			return item;
		}

		/// <summary>Пункт этого уровня с заданным именем; null, если такого нет.</summary>
		public MenuItem FindByName(string name)
		{
			return this.FirstOrDefault(item => item.Name == name);
		}

		internal IEnumerable<MenuItem> Flatten()
		{
			foreach (var item in this)
			{
				yield return item;
				foreach (var child in item.Items.Flatten())
					yield return child;
			}
		}

		/// <summary>Пункт по пути из индексов через точку ("2.0").</summary>
		internal MenuItem FindByPath(string path)
		{
			MenuItem item = null;
			var items = this;
			foreach (var part in (path ?? "").Split('.'))
			{
				int index;
				if (!int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0 || index >= items.Count)
					return null;
				item = items[index];
				items = item.Items;
			}
			return item;
		}

		internal object[] SaveState()
		{
			return this.Select(item => (object)new object[] {
				item.Text, item.Name, item.NavigateUrl, item.Image.Url, item.Image.IconID,
				item.ToolTip, item.Enabled, item.Selected, item.Items.SaveState()
			}).ToArray();
		}

		/// <summary>Восстанавливает пункты: совпадающие по числу обновляет, иначе создает заново.</summary>
		internal void LoadState(object[] state)
		{
			if (state.Length != Count)
			{
				Clear();
				for (int i = 0; i < state.Length; i++)
					Add(new MenuItem());
			}
			for (int i = 0; i < state.Length; i++)
			{
				var values = (object[])state[i];
				var item = this[i];
				item.Text = (string)values[0];
				item.Name = (string)values[1];
				item.NavigateUrl = (string)values[2];
				item.Image.Url = (string)values[3];
				item.Image.IconID = (string)values[4];
				item.ToolTip = (string)values[5];
				item.Enabled = (bool)values[6];
				item.SetSelected((bool)values[7]);
				item.Items.LoadState((object[])values[8]);
			}
		}

		protected override void InsertItem(int index, MenuItem item)
		{
			base.InsertItem(index, item);
			item.Collection = this;
			Menu?.ItemsChanged();
		}

		protected override void SetItem(int index, MenuItem item)
		{
			this[index].Collection = null;
			base.SetItem(index, item);
			item.Collection = this;
			Menu?.ItemsChanged();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Collection = null;
			base.RemoveItem(index);
			Menu?.ItemsChanged();
		}

		protected override void ClearItems()
		{
			foreach (var item in this)
				item.Collection = null;
			base.ClearItems();
			Menu?.ItemsChanged();
		}
	}

	/// <summary>Рисунок пункта.</summary>
	public class ItemImageProperties
	{
		/// <summary>Адрес рисунка.</summary>
		public string Url { get; set; } = "";

		/// <summary>Имя встроенного значка DevExpress; встроенных значков здесь нет, выводится только Url.</summary>
		public string IconID { get; set; } = "";
	}

	/// <summary>Контейнер, в который выводится шаблон пункта меню.</summary>
	public class MenuItemTemplateContainer : Control, INamingContainer
	{
		internal MenuItemTemplateContainer() { }
	}

	public delegate void MenuItemEventHandler(object source, MenuItemEventArgs e);

	public class MenuItemEventArgs : EventArgs
	{
		internal MenuItemEventArgs(MenuItem item)
		{
			Item = item;
		}

		public MenuItem Item { get; }
	}
}
