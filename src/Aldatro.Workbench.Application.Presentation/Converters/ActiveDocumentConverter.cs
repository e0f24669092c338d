namespace Aldatro.Workbench.Application.Presentation.Converters
{
  using System;
  using System.Globalization;
  using System.Windows.Data;

  using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

  /// <summary>
  /// Hands the docking manager's active content back to the active document only where it is a document (or none), not a utility.
  /// </summary>
  public class ActiveDocumentConverter : IValueConverter
  {
    #region Public Methods and Operators

    /// <summary>
    /// The source value reaches the docking manager unchanged.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Utility content returns Binding.DoNothing, which leaves the source as it was. Null still
      // passes through, so no document can be active.
      return value == null || value is IDocumentViewModel ? value : Binding.DoNothing;
    }

    #endregion
  }
}
