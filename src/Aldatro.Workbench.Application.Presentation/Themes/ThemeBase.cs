/*
 * Adapts AvalonDock's Theme to XAML files under this project's Themes folder. Each subclass passes
 * a file name, and GetResourceUri turns it into the relative component URI that AvalonDock loads.
 */
namespace Aldatro.Workbench.Application.Presentation.Themes
{
  using System;
  using System.Windows;

  using Xceed.Wpf.AvalonDock.Themes;

  public class ThemeBase : Theme
  {
    #region Fields

    private readonly string relativePath;

    #endregion

    #region Constructors and Destructors

    public ThemeBase(string relativePath)
    {
      this.relativePath = relativePath;
    }

    #endregion

    #region Public Methods and Operators

    public override Uri GetResourceUri()
    {
      // The name is appended unchanged, so it must be relative to the Themes folder:
      // "DarkTheme.xaml" ends the URI with "/Themes/DarkTheme.xaml".
      return new Uri(string.Format("/Aldatro.Workbench.Application;component/src/Aldatro.Workbench.Application.Presentation/Themes/{0}", relativePath), UriKind.Relative);
    }

    #endregion
  }
}
