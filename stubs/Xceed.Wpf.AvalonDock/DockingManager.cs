// Stand-in for Xceed AvalonDock's docking manager: the docking, floating and theme UI is not rebuilt.
// It shows the items of AnchorablesSource (tool windows) and DocumentsSource (documents) as tabs, each
// through a layout item styled by LayoutItemContainerStyleSelector and drawn by LayoutItemTemplateSelector,
// and keeps ActiveContent and the layout items' IsActive in step with the selected tab, both ways.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using Xceed.Wpf.AvalonDock.Controls;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]

namespace Xceed.Wpf.AvalonDock
{
	public class DockingManager : ContentControl
	{
		public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
			"DocumentsSource", typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e, true)));

		public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
			"AnchorablesSource", typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e, false)));

		public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
			"ActiveContent", typeof(object), typeof(DockingManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DockingManager)d).OnActiveContentChanged()));

		public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = DependencyProperty.Register(
			"LayoutItemTemplateSelector", typeof(DataTemplateSelector), typeof(DockingManager), new PropertyMetadata(null, (d, e) => ((DockingManager)d).Restyle()));

		public static readonly DependencyProperty LayoutItemContainerStyleSelectorProperty = DependencyProperty.Register(
			"LayoutItemContainerStyleSelector", typeof(StyleSelector), typeof(DockingManager), new PropertyMetadata(null, (d, e) => ((DockingManager)d).Restyle()));

		private readonly TabControl anchorablesPane = new TabControl { TabStripPlacement = Dock.Bottom };
		private readonly TabControl documentsPane = new TabControl();
		private readonly List<LayoutItem> items = new List<LayoutItem>();
		private NotifyCollectionChangedEventHandler documentsHandler;
		private NotifyCollectionChangedEventHandler anchorablesHandler;
		private bool isActivating;

		public DockingManager()
		{
			// The panes sit in a fixed grid, tool windows in a 300-pixel column left of a splitter
			// and documents to the right. AvalonDock instead arranges its panes from its Layout,
			// which this stub lacks.
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			var splitter = new GridSplitter { Width = 4, HorizontalAlignment = HorizontalAlignment.Stretch };
			Grid.SetColumn(splitter, 1);
			Grid.SetColumn(documentsPane, 2);
			grid.Children.Add(anchorablesPane);
			grid.Children.Add(splitter);
			grid.Children.Add(documentsPane);
			foreach (var pane in new[] { anchorablesPane, documentsPane })
			{
				pane.SelectionChanged += (s, e) => { if (e.OriginalSource == s) ActivateSelected((TabControl)s); };
				pane.GotKeyboardFocus += (s, e) => ActivateSelected((TabControl)s);
			}
			Content = grid;
		}

		public IEnumerable DocumentsSource
		{
			get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
			set { SetValue(DocumentsSourceProperty, value); }
		}

		public IEnumerable AnchorablesSource
		{
			get { return (IEnumerable)GetValue(AnchorablesSourceProperty); }
			set { SetValue(AnchorablesSourceProperty, value); }
		}

		public object ActiveContent
		{
			get { return GetValue(ActiveContentProperty); }
			set { SetValue(ActiveContentProperty, value); }
		}

		public DataTemplateSelector LayoutItemTemplateSelector
		{
			get { return (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty); }
			set { SetValue(LayoutItemTemplateSelectorProperty, value); }
		}

		public StyleSelector LayoutItemContainerStyleSelector
		{
			get { return (StyleSelector)GetValue(LayoutItemContainerStyleSelectorProperty); }
			set { SetValue(LayoutItemContainerStyleSelectorProperty, value); }
		}

		/// <summary>
		/// The layout items of the tool windows and documents shown, in their panes' order.
		/// </summary>
		internal IEnumerable<LayoutItem> LayoutItems
		{
			get { return anchorablesPane.Items.Cast<TabItem>().Concat(documentsPane.Items.Cast<TabItem>()).Select(t => (LayoutItem)t.Tag); }
		}

		internal void Activate(object content)
		{
			if (!isActivating)
				SetCurrentValue(ActiveContentProperty, content);
		}

		/// <summary>
		/// Makes the pane's selected content the active one; a pane left without one clears the active content only where that is no longer shown.
		/// </summary>
		private void ActivateSelected(TabControl pane)
		{
			var content = ((TabItem)pane.SelectedItem)?.Content;
			if (content != null || !items.Any(i => ReferenceEquals(i.Model, ActiveContent)))
				Activate(content);
		}

		internal void OnItemVisibilityChanged(LayoutItem item)
		{
			var pane = anchorablesPane.Items.Contains(item.Tab) ? anchorablesPane : documentsPane.Items.Contains(item.Tab) ? documentsPane : null;
			var selected = pane?.SelectedItem as TabItem;
			if (pane == null)
				return;
			if (item.Visibility != Visibility.Visible && selected == item.Tab)
				pane.SelectedItem = pane.Items.Cast<TabItem>().FirstOrDefault(t => t.Visibility == Visibility.Visible);
			else if (item.Visibility == Visibility.Visible && (selected == null || selected.Visibility != Visibility.Visible))
				pane.SelectedItem = item.Tab;
		}

		private void OnSourceChanged(DependencyPropertyChangedEventArgs e, bool isDocuments)
		{
			var handler = isDocuments ? new NotifyCollectionChangedEventHandler((s, a) => Synchronize(true)) : (s, a) => Synchronize(false);
			if (isDocuments)
				documentsHandler = Subscribe(e, documentsHandler, handler);
			else
				anchorablesHandler = Subscribe(e, anchorablesHandler, handler);
			Synchronize(isDocuments);
		}

		private static NotifyCollectionChangedEventHandler Subscribe(DependencyPropertyChangedEventArgs e, NotifyCollectionChangedEventHandler oldHandler, NotifyCollectionChangedEventHandler newHandler)
		{
			var oldCollection = e.OldValue as INotifyCollectionChanged;
			if (oldCollection != null && oldHandler != null)
				oldCollection.CollectionChanged -= oldHandler;
			var newCollection = e.NewValue as INotifyCollectionChanged;
			if (newCollection != null)
				newCollection.CollectionChanged += newHandler;
			return newHandler;
		}

		/// <summary>
		/// Makes the pane's tabs show the source's items in its order: a tab for each new item, none for a removed one.
		/// </summary>
		private void Synchronize(bool isDocuments)
		{
			var pane = isDocuments ? documentsPane : anchorablesPane;
			var models = ((isDocuments ? DocumentsSource : AnchorablesSource) ?? new object[0]).Cast<object>().ToList();
			foreach (var tab in pane.Items.Cast<TabItem>().Where(t => !models.Contains(((LayoutItem)t.Tag).Model)).ToList())
			{
				var removed = (LayoutItem)tab.Tag;
				items.Remove(removed);
				pane.Items.Remove(tab);
				removed.Manager = null;
				removed.Style = null;
			}
			for (var index = 0; index < models.Count; index++)
			{
				var item = items.FirstOrDefault(i => ReferenceEquals(i.Model, models[index]));
				if (item != null && pane.Items.IndexOf(item.Tab) == index)
					continue;
				if (item != null)
				{
					pane.Items.Remove(item.Tab);
					pane.Items.Insert(index, item.Tab);
					continue;
				}
				item = CreateItem(models[index], isDocuments);
				pane.Items.Insert(index, item.Tab);
				item.Style = LayoutItemContainerStyleSelector?.SelectStyle(item.Model, item);
				if (ReferenceEquals(item.Model, ActiveContent))
					pane.SelectedItem = item.Tab;
			}
		}

		private LayoutItem CreateItem(object model, bool isDocument)
		{
			var item = isDocument ? (LayoutItem)new LayoutDocumentItem() : new LayoutAnchorableItem();
			item.Manager = this;
			item.Model = model;
			item.DataContext = item;

			var title = new TextBlock();
			title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = item });
			var close = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
			close.SetBinding(Button.CommandProperty, new Binding(isDocument ? "CloseCommand" : "HideCommand") { Source = item });
			var header = new StackPanel { Orientation = Orientation.Horizontal };
			header.Children.Add(title);
			header.Children.Add(close);

			item.Tab = new TabItem { Header = header, Content = model, Tag = item, ContentTemplateSelector = LayoutItemTemplateSelector };
			item.Tab.SetBinding(VisibilityProperty, new Binding("Visibility") { Source = item });
			items.Add(item);
			return item;
		}

		private void Restyle()
		{
			foreach (var item in items)
			{
				item.Tab.ContentTemplateSelector = LayoutItemTemplateSelector;
				item.Style = LayoutItemContainerStyleSelector?.SelectStyle(item.Model, item);
			}
		}

		private void OnActiveContentChanged()
		{
			var active = items.FirstOrDefault(i => ReferenceEquals(i.Model, ActiveContent));
			isActivating = true;
			try
			{
				if (active != null)
					active.Tab.IsSelected = true;
				foreach (var item in items)
					item.SetCurrentValue(LayoutItem.IsActiveProperty, item == active);
			}
			finally
			{
				isActivating = false;
			}
		}
	}
}

namespace Xceed.Wpf.AvalonDock.Controls
{
	using System.Windows.Input;

	/// <summary>
	/// The stand-in's layout item: what a container style sets for one shown content (its <see cref="Model"/>).
	/// Its DataContext is itself, so a style binds the content's members as <c>Model.…</c>, as with AvalonDock.
	/// </summary>
	public abstract class LayoutItem : FrameworkElement
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title", typeof(string), typeof(LayoutItem));

		public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register(
			"ContentId", typeof(string), typeof(LayoutItem));

		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
			"IsActive", typeof(bool), typeof(LayoutItem), new PropertyMetadata(false, (d, e) => ((LayoutItem)d).OnIsActiveChanged()));

		/// <summary>
		/// This property has no default value here. The document's close button therefore does
		/// nothing unless a container style sets a command, unlike AvalonDock, whose default close
		/// command closes the document.
		/// </summary>
		public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
			"CloseCommand", typeof(ICommand), typeof(LayoutItem));

		public object Model { get; internal set; }

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string ContentId
		{
			get { return (string)GetValue(ContentIdProperty); }
			set { SetValue(ContentIdProperty, value); }
		}

		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		public ICommand CloseCommand
		{
			get { return (ICommand)GetValue(CloseCommandProperty); }
			set { SetValue(CloseCommandProperty, value); }
		}

		internal DockingManager Manager { get; set; }

		internal TabItem Tab { get; set; }

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == VisibilityProperty && Manager != null)
				Manager.OnItemVisibilityChanged(this);
		}

		private void OnIsActiveChanged()
		{
			if (IsActive && Manager != null)
				Manager.Activate(Model);
		}
	}

	public class LayoutDocumentItem : LayoutItem
	{
	}

	public class LayoutAnchorableItem : LayoutItem
	{
		public LayoutAnchorableItem()
		{
			HideCommand = new HideItemCommand(this);
		}

		/// <summary>
		/// Hides the tool window (its tab) without closing it, as AvalonDock's anchorable close button does.
		/// </summary>
		public ICommand HideCommand { get; private set; }

		private sealed class HideItemCommand : ICommand
		{
			private readonly LayoutItem item;

			public HideItemCommand(LayoutItem item)
			{
				this.item = item;
			}

			public event System.EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public void Execute(object parameter)
			{
				item.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
			}
		}
	}
}

namespace Xceed.Wpf.AvalonDock.Themes
{
	using System;

	/// <summary>
	/// Nothing here takes a Theme, since the manager has no Theme property, unlike AvalonDock's, so
	/// theme resources are never loaded.
	/// </summary>
	public abstract class Theme
	{
		public abstract Uri GetResourceUri();
	}
}

namespace Xceed.Wpf.AvalonDock.Layout
{
	public class LayoutContent
	{
		public string ContentId { get; set; }

		/// <summary>
		/// The flag is only stored: setting it activates nothing, unlike AvalonDock, where it makes
		/// the content the manager's active one.
		/// </summary>
		public bool IsActive { get; set; }

		public bool CanFloat { get; set; }

		/// <summary>
		/// The content is only stored and does not enter a pane through this property, unlike
		/// AvalonDock, where the layout shows it.
		/// </summary>
		public object Content { get; set; }
	}
}
