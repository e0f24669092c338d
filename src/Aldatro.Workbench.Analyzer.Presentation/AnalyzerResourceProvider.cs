/*
 * Contributes the analyzer's XAML resources to the application through MEF: exported as an
 * IResourceDictionaryProvider, it yields a single dictionary whose source is a pack URI to
 * Resources.xaml inside this assembly.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Aldatro.Common.Presentation.Resources;
using Aldatro.Common.Utils;

namespace Aldatro.Workbench.Analyzer.Presentation
{
    [Export(typeof(IResourceDictionaryProvider))]
    public class AnalyzerResourceProvider : IResourceDictionaryProvider
    {
        public IEnumerable<ResourceDictionary> GetResourceDictionaries()
        {
            yield return new ResourceDictionary
                {
                    Source = PackUriHelper.CreateUri("src/Aldatro.Workbench.Analyzer.Presentation/Assets/Resources.xaml", GetType().Assembly)
                };
        }
    }
}
