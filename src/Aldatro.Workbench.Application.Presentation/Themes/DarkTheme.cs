/*
 * Docking theme whose resources come from DarkTheme.xaml, resolved through ThemeBase.
 */
namespace Aldatro.Workbench.Application.Presentation.Themes
{
  public class DarkTheme : ThemeBase
  {
    #region Constructors and Destructors

    public DarkTheme()
      : base("DarkTheme.xaml")
    {
    }

    #endregion
  }
}
