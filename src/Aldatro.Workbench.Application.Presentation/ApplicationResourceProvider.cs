/*
 * Exports one resource dictionary to MEF as an IResourceDictionaryProvider, loaded from the
 * Resources.xaml asset.
 */
namespace Aldatro.Workbench.Application.Presentation
{
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Windows;

  using Aldatro.Common.Presentation.Resources;
  using Aldatro.Common.Utils;

  [Export(typeof(IResourceDictionaryProvider))]
  public class ApplicationResourceProvider : IResourceDictionaryProvider
  {
    #region Public Methods and Operators

    public IEnumerable<ResourceDictionary> GetResourceDictionaries()
    {
      // The URI is built against the assembly of the runtime type, so a subclass in another
      // assembly would look for the path there.
      yield return new ResourceDictionary { Source = PackUriHelper.CreateUri("src/Aldatro.Workbench.Application.Presentation/Assets/Resources.xaml", GetType().Assembly) };
    }

    #endregion
  }
}
