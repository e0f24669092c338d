/*
 * Docking theme backed by LightTheme.xaml; ThemeBase turns the file name into its URI.
 */
namespace Aldatro.Workbench.Application.Presentation.Themes
{
  using Xceed.Wpf.AvalonDock.Themes;

  public class LightTheme : ThemeBase
  {
    #region Constructors and Destructors

    public LightTheme()
      : base("LightTheme.xaml")
    {
    }

    #endregion
  }
}
