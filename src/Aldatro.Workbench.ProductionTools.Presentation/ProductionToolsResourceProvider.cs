/*
 * Supplies the production tools' XAML resources: exported through MEF as a resource dictionary
 * provider, it yields one dictionary whose pack URI points to Resources.xaml inside this assembly.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Aldatro.Common.Presentation.Resources;
using Aldatro.Common.Utils;

namespace Aldatro.Workbench.ProductionTools.Presentation
{
    [Export(typeof(IResourceDictionaryProvider))]
    public class ProductionToolsResourceProvider : IResourceDictionaryProvider
    {
        public IEnumerable<ResourceDictionary> GetResourceDictionaries()
        {
            yield return new ResourceDictionary
                {
                    Source = PackUriHelper.CreateUri("src/Aldatro.Workbench.ProductionTools.Presentation/Assets/Resources.xaml", GetType().Assembly)
                };
        }
    }
}
