/*
 * Fluent AddMenuItem overloads on IContextMenuCategory. Each fills the unused arguments of the
 * five-argument AddMenuItem with null and returns the category, so calls can be chained.
 */
using System;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

public static class _IContextMenuCategoryExtensions
{
    public static IContextMenuCategory AddMenuItem(
        this IContextMenuCategory self,
        string caption,
        Uri iconUri = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Only the caption, icon and child builder are forwarded; execute and canExecute are
        // passed as null.
        self.AddMenuItem(caption, iconUri, null, null, defineChildMenuItems);
        return self;
    }

    public static IContextMenuCategory AddMenuItem(
        this IContextMenuCategory self,
        string caption,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Forwards just the caption and child builder; icon, execute and canExecute are all null.
        self.AddMenuItem(caption, null, null, null, defineChildMenuItems);
        return self;
    }

    public static IContextMenuCategory AddMenuItem(
        this IContextMenuCategory self,
        string caption,
        Action execute = null,
        Func<bool> canExecute = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // The icon is null here; whatever the inner call returns is ignored and self is returned.
        self.AddMenuItem(caption, null, execute, canExecute, defineChildMenuItems);
        return self;
    }
}
