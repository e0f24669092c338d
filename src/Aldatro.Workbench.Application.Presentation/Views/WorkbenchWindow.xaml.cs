/*
 * Main workbench window, shared by MEF, whose data context is the imported
 * WorkbenchWindowViewModel. It also serves as ILayoutViewServices, writing and reading the
 * AvalonDock layout as XML. On restore, the caller supplies content for each saved ContentId, and
 * panes it cannot supply are dropped. The remaining event handlers link the workspace explorer's
 * tree view to its view model: tree selection, selection on right click, opening a node on double
 * click, and refreshing context menus when they open.
 */
namespace Aldatro.Workbench.Application.Presentation.Views
{
  using System;
  using System.ComponentModel.Composition;
  using System.IO;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;

  using Xceed.Wpf.AvalonDock.Layout.Serialization;

  using Aldatro.Common.Presentation;
  using Aldatro.Common.Presentation.Views;
  using Aldatro.Workbench.Application.PresentationModel.ViewModels;
  using Aldatro.Workbench.Application.PresentationModel.ViewServices;
  using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public partial class WorkbenchWindow : WindowBase, ILayoutViewServices
  {
    #region Constructors and Destructors

    public WorkbenchWindow()
    {
      InitializeComponent();
      Loaded += WorkbenchWindow_Loaded;
    }

    void WorkbenchWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // Runs on Loaded rather than in the constructor, so view services are enabled only once the
      // window has loaded.
      ViewServices.SetIsEnabled(this, true);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// MEF sets this import after construction. The view model lives only in DataContext, so
    /// bindings and this getter share one source; the getter throws InvalidCastException if
    /// DataContext holds another type.
    /// </summary>
    [Import]
    public WorkbenchWindowViewModel ViewModel
    {
      get
      {
        return (WorkbenchWindowViewModel)DataContext;
      }
      set
      {
        DataContext = value;
      }
    }
    #endregion

    #region Public Methods and Operators

    void ILayoutViewServices.SaveLayout(Stream stream)
    {
      // Writes the current state of dockingManager to the caller's stream, using a fresh
      // serializer on each call.
      var layoutSerializer = new XmlLayoutSerializer(dockingManager);
      layoutSerializer.Serialize(stream);
    }

    void ILayoutViewServices.LoadLayout(Stream stream, Func<string, bool, object> openContent)
    {
      var layoutSerializer = new XmlLayoutSerializer(dockingManager);
      layoutSerializer.LayoutSerializationCallback += (o, args) =>
        {
          // Each saved pane is rebuilt from its ContentId and active flag through the caller's
          // callback.
          args.Content = openContent(args.Model.ContentId, args.Model.IsActive);
          // Every restored pane is made floatable, whatever it was before.
          args.Model.CanFloat = true;
          // A null result cancels that pane, so it is left out of the restored layout.
          if (args.Content == null)
            args.Cancel = true;
        };
      // The handler is attached before Deserialize, which raises it for each saved content.
      layoutSerializer.Deserialize(stream);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Hands the node selected in the workspace explorer's tree to the explorer; its commands act on the selected node.
    /// </summary>
    void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // The tree's DataContext identifies the explorer, and events from other sources are ignored.
      // A node that is not an IWorkspaceNodeViewModel<object> clears the selection to null.
      var explorer = (e.OriginalSource as FrameworkElement)?.DataContext as WorkspaceExplorerViewModel;
      if (explorer != null)
        explorer.SelectedWorkspaceNodeViewModel = e.NewValue as IWorkspaceNodeViewModel<object>;
    }

    /// <summary>
    /// In the workspace explorer's tree a right click selects the node (whose context menu opens) and a double click opens the node's document.
    /// </summary>
    void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var item = (e.OriginalSource as DependencyObject)?.Find<TreeViewItem>();
      var explorer = item?.Find<TreeView>()?.DataContext as WorkspaceExplorerViewModel;
      // Clicks outside a tree item, or outside the explorer's tree, are left alone.
      if (explorer == null)
        return;
      // Setting IsSelected raises the selection handler above, so the explorer's selected node
      // matches the node whose menu opens.
      if (e.ChangedButton == MouseButton.Right)
        item.IsSelected = true;
      else if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
        explorer.NotifyNodeDoubleClicked(item.DataContext as IWorkspaceNodeViewModel);
    }

    /// <summary>
    /// Reads a bound context menu's items anew each time it opens, as the workspace nodes build them.
    /// </summary>
    void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // Walks up the visual tree from the element under the pointer. The nearest element with a
      // ContextMenu has its ItemsSource binding re-read. If there is no such binding, the ?. makes
      // this a no-op. The event is not marked handled, so the menu still opens.
      for (var element = e.OriginalSource as FrameworkElement; element != null; element = VisualTreeHelper.GetParent(element) as FrameworkElement)
      {
        if (element.ContextMenu != null)
        {
          BindingOperations.GetBindingExpression(element.ContextMenu, ItemsControl.ItemsSourceProperty)?.UpdateTarget();
          return;
        }
      }
    }

    #endregion
  }
}
