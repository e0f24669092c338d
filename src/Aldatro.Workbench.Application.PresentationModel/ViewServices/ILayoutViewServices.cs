/*
 * Saves and loads a view layout through streams, opening content on load through a callback.
 */
using System;
using System.IO;
using System.Windows;

namespace Aldatro.Workbench.Application.PresentationModel.ViewServices
{
    public interface ILayoutViewServices
    {
        void SaveLayout(Stream stream);
        void LoadLayout(Stream stream, Func<string, bool, Object> openContent);
    }
}
