// Заменитель DevExpress.Web: панель навигации ASPxNavBar (группы с пунктами и содержимым).
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Web.UI;

namespace DevExpress.Web
{
	/// <summary>
	/// Панель навигации: группы с заголовком, списком пунктов и содержимым из шаблона ContentTemplate.
	/// Доступный пункт вызывает обратную отправку и событие ItemClick.
	/// </summary>
	public class ASPxNavBar : ASPxWebControl, IPostBackEventHandler
	{
		private static readonly object EventItemClick = new object();

		public ASPxNavBar()
		{
			Groups = new NavBarGroupCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public NavBarGroupCollection Groups { get; }

		public event NavBarItemEventHandler ItemClick
		{
			add { Events.AddHandler(EventItemClick, value); }
			remove { Events.RemoveHandler(EventItemClick, value); }
		}

		protected virtual void OnItemClick(NavBarItemEventArgs e)
		{
			((NavBarItemEventHandler)Events[EventItemClick])?.Invoke(this, e);
		}

		internal void EnsureContent()
		{
			EnsureChildControls();
		}

		/// <summary>Содержимое групп (создается из шаблонов при первом обращении).</summary>
		public override ControlCollection Controls
		{
			get
			{
				EnsureChildControls();
				return base.Controls;
			}
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			foreach (var group in Groups)
			{
				group.ContentContainer = new NavBarGroupTemplateContainer();
				group.ContentTemplate?.InstantiateIn(group.ContentContainer);
				Controls.Add(group.ContentContainer);
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			var parts = (eventArgument ?? "").Split('.');
			int groupIndex, itemIndex;
			if (parts.Length != 2
				|| !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out groupIndex)
				|| !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemIndex)
				|| groupIndex < 0 || groupIndex >= Groups.Count
				|| itemIndex < 0 || itemIndex >= Groups[groupIndex].Items.Count)
				return;
			var item = Groups[groupIndex].Items[itemIndex];
			if (item.Enabled)
				OnItemClick(new NavBarItemEventArgs(item));
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			EnsureChildControls();
			// Each group is written open, with its header, items and content; this stub has no
			// expanding or collapsing, while DevExpress ASPxNavBar groups can be collapsed from
			// their headers.
			for (int g = 0; g < Groups.Count; g++)
			{
				var group = Groups[g];
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxnb-group");
				writer.AddAttribute("data-name", group.Name);
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				if (group.Text.Length > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxnb-header");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.WriteEncodedText(group.Text);
					writer.RenderEndTag();
				}
				if (group.Items.Count > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxnb-items");
					writer.RenderBeginTag(HtmlTextWriterTag.Ul);
					for (int i = 0; i < group.Items.Count; i++)
					{
						var item = group.Items[i];
						writer.AddAttribute(HtmlTextWriterAttribute.Class, item.Enabled ? "dxnb-item" : "dxnb-item dxnb-disabled");
						writer.AddAttribute("data-name", item.Name);
						writer.RenderBeginTag(HtmlTextWriterTag.Li);
						if (item.Enabled)
						{
							// Each enabled item becomes a postback link, so a click always raises
							// the server ItemClick here; DevExpress ASPxNavBar raises it on the
							// server only with AutoPostBack or when a client handler asks for
							// server processing.
							writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this,
								g.ToString(CultureInfo.InvariantCulture) + "." + i.ToString(CultureInfo.InvariantCulture)));
							writer.RenderBeginTag(HtmlTextWriterTag.A);
						}
						else
							writer.RenderBeginTag(HtmlTextWriterTag.Span);
						writer.WriteEncodedText(item.Text);
						writer.RenderEndTag();
						writer.RenderEndTag();
					}
					writer.RenderEndTag();
				}
				if (group.ContentTemplate != null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxnb-content");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					group.ContentContainer.RenderControl(writer);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
		}
	}

	/// <summary>Группа панели навигации.</summary>
	[ParseChildren(true)]
	public class NavBarGroup
	{
		public string Name { get; set; } = "";

		public string Text { get; set; } = "";

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public NavBarItemCollection Items { get; } = new NavBarItemCollection();

		/// <summary>Шаблон содержимого группы.</summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(NavBarGroupTemplateContainer))]
		public ITemplate ContentTemplate { get; set; }

		internal ASPxNavBar NavBar { get; set; }

		internal NavBarGroupTemplateContainer ContentContainer { get; set; }

		/// <summary>Ищет элемент управления в содержимом группы.</summary>
		public Control FindControl(string id)
		{
			NavBar?.EnsureContent();
			return ContentContainer?.FindControl(id);
		}
	}

	/// <summary>Контейнер, в который выводится содержимое группы.</summary>
	public class NavBarGroupTemplateContainer : Control, INamingContainer
	{
		internal NavBarGroupTemplateContainer() { }
	}

	public class NavBarGroupCollection : Collection<NavBarGroup>
	{
		private readonly ASPxNavBar navBar;

		internal NavBarGroupCollection(ASPxNavBar navBar)
		{
			this.navBar = navBar;
		}

		protected override void InsertItem(int index, NavBarGroup item)
		{
			base.InsertItem(index, item);
			item.NavBar = navBar;
		}

		protected override void SetItem(int index, NavBarGroup item)
		{
			base.SetItem(index, item);
			item.NavBar = navBar;
		}
	}

	/// <summary>Пункт панели навигации.</summary>
	public class NavBarItem
	{
		public string Name { get; set; } = "";

		public string Text { get; set; } = "";

		public bool Enabled { get; set; } = true;
	}

	public class NavBarItemCollection : Collection<NavBarItem>
	{
		internal NavBarItemCollection() { }
	}

	public delegate void NavBarItemEventHandler(object source, NavBarItemEventArgs e);

	public class NavBarItemEventArgs : EventArgs
	{
		internal NavBarItemEventArgs(NavBarItem item)
		{
			Item = item;
		}

		public NavBarItem Item { get; }
	}
}
