namespace Aldatro.Workbench.Application.Presentation.Views
{
  using System;
  using System.ComponentModel.Composition;
  using System.IO;
  using System.Windows;

  using Xceed.Wpf.AvalonDock.Layout.Serialization;

  using Aldatro.Common.Presentation;
  using Aldatro.Common.Presentation.Views;
  using Aldatro.Workbench.Application.PresentationModel.ViewModels;
  using Aldatro.Workbench.Application.PresentationModel.ViewServices;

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
      ViewServices.SetIsEnabled(this, true);
    }

    #endregion

    #region Public Properties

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
      var layoutSerializer = new XmlLayoutSerializer(dockingManager);
      layoutSerializer.Serialize(stream);
    }

    void ILayoutViewServices.LoadLayout(Stream stream, Func<string, bool, object> openContent)
    {
      var layoutSerializer = new XmlLayoutSerializer(dockingManager);
      layoutSerializer.LayoutSerializationCallback += (o, args) =>
        {
          args.Content = openContent(args.Model.ContentId, args.Model.IsActive);
          args.Model.CanFloat = true;
          if (args.Content == null)
            args.Cancel = true;
        };
      layoutSerializer.Deserialize(stream);
    }

    #endregion
  }
}
