/*
 * Docking theme whose resources come from BlueTheme.xaml, resolved through ThemeBase.
 */
namespace Aldatro.Workbench.Application.Presentation.Themes
{
  public class BlueTheme : ThemeBase
  {
    #region Constructors and Destructors

    public BlueTheme()
      : base("BlueTheme.xaml")
    {
    }

    #endregion
  }
}
