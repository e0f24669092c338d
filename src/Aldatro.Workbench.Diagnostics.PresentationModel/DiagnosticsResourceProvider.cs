/*
 * Supplies, through the MEF IResourceDictionaryProvider export, one WPF resource dictionary loaded
 * by pack URI from Assets/Resources.xaml in this assembly.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Aldatro.Common.Presentation.Resources;
using Aldatro.Common.Utils;

namespace Aldatro.Workbench.Diagnostics.PresentationModel
{
    [Export(typeof(IResourceDictionaryProvider))]
    public class DiagnosticsResourceProvider : IResourceDictionaryProvider
    {
        public IEnumerable<ResourceDictionary> GetResourceDictionaries()
        {
            // Because of yield return, each enumeration creates a new dictionary.
            yield return new ResourceDictionary
                {
                    Source = PackUriHelper.CreateUri("src/Aldatro.Workbench.Diagnostics.PresentationModel/Assets/Resources.xaml", GetType().Assembly)
                };
        }
    }
}
