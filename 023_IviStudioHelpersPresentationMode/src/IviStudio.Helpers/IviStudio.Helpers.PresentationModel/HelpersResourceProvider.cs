using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Aldatro.Common.Presentation.Resources;
using Aldatro.Common.Utils;

namespace Aldatro.Workbench.Helpers.PresentationModel
{
    [Export(typeof(IResourceDictionaryProvider))]
    public class HelpersResourceProvider : IResourceDictionaryProvider
    {
        public IEnumerable<ResourceDictionary> GetResourceDictionaries()
        {
            yield return new ResourceDictionary
                {
                    Source = PackUriHelper.CreateUri("023_IviStudioHelpersPresentationMode/src/IviStudio.Helpers/IviStudio.Helpers.PresentationModel/Assets/Resources.xaml", GetType().Assembly)
                };
        }
    }
}
