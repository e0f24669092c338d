/*
 * Fluent helpers over IContextMenuCategoryManager. Categories are looked up by name and created on
 * demand in a given area, Middle by default. The manager-level AddMenuItem, AddAsyncMenuItem and
 * AddSeparator all target the category named by string.Empty, so items added this way land
 * together. Each method returns the manager so calls chain. The shorter overloads fill missing
 * icon, command or child arguments with null and delegate to the full five-argument forms.
 */
using System;
using Aldatro.Workbench.Framework.PresentationModel.Services;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

public static class _IContextMenuCategoryManagerExtensions
{
    public static IContextMenuCategory GetOrCreateCategory(
        this IContextMenuCategoryManager self,
        string name,
        ContextMenuCategoryArea area = ContextMenuCategoryArea.Middle)
    {
        // The area only matters when GetCategory returns null; asking for an existing name with
        // another area returns the existing category unchanged.
        return self.GetCategory(name) ?? self.CreateCategory(name, area);
    }

    public static IContextMenuCategoryManager ForCategory(
        this IContextMenuCategoryManager self,
        string name,
        ContextMenuCategoryArea area,
        Action<IContextMenuCategory> action)
    {
        var category = self.GetOrCreateCategory(name, area);
        // action runs synchronously before the manager is returned; a null action throws
        // NullReferenceException here.
        action(category);
        return self;
    }

    public static IContextMenuCategoryManager ForCategory(
        this IContextMenuCategoryManager self,
        string name,
        Action<IContextMenuCategory> action)
    {
        // Same as the overload above with the area fixed to Middle.
        return self.ForCategory(name, ContextMenuCategoryArea.Middle, action);
    }

    public static IContextMenuCategoryManager AddMenuItem(
        this IContextMenuCategoryManager self,
        string caption,
        Uri iconUri = null,
        Action execute = null,
        Func<bool> canExecute = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // The category named string.Empty is shared with AddAsyncMenuItem and AddSeparator and is
        // created in the Middle area on first use.
        var category = self.GetOrCreateCategory(string.Empty);

        category.AddMenuItem(caption, iconUri, execute, canExecute, defineChildMenuItems);

        return self;
    }

    public static IContextMenuCategoryManager AddAsyncMenuItem(
        this IContextMenuCategoryManager self,
        string caption,
        Uri iconUri = null,
        Func<System.Threading.Tasks.Task> execute = null,
        Func<bool> canExecute = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Uses the same string.Empty category as the synchronous items, but calls the category's
        // async variant, whose execute returns a Task.
        var category = self.GetOrCreateCategory(string.Empty);

        category.AddAsyncMenuItem(caption, iconUri, execute, canExecute, defineChildMenuItems);

        return self;
    }

    public static IContextMenuCategoryManager AddSeparator(this IContextMenuCategoryManager self)
    {
        // The separator goes into the same string.Empty category as manager-level menu items.
        var category = self.GetOrCreateCategory(string.Empty);

        category.AddSeparator();

        return self;
    }

    public static IContextMenuCategoryManager AddMenuItem(
        this IContextMenuCategoryManager self,
        string caption,
        Uri iconUri = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Leaves execute and canExecute null and keeps the icon.
        return self.AddMenuItem(caption, iconUri, null, null, defineChildMenuItems);
    }

    public static IContextMenuCategoryManager AddMenuItem(
        this IContextMenuCategoryManager self,
        string caption,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Caption and children only; icon, execute and canExecute are null.
        return self.AddMenuItem(caption, null, null, null, defineChildMenuItems);
    }

    public static IContextMenuCategoryManager AddMenuItem(
        this IContextMenuCategoryManager self,
        string caption,
        Action execute = null,
        Func<bool> canExecute = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Command overload without an icon; a null iconUri is passed on.
        return self.AddMenuItem(caption, null, execute, canExecute, defineChildMenuItems);
    }

    public static IContextMenuCategoryManager AddAsyncMenuItem(
        this IContextMenuCategoryManager self,
        string caption,
        Func<System.Threading.Tasks.Task> execute = null,
        Func<bool> canExecute = null,
        Action<IContextMenuItemBuilder> defineChildMenuItems = null)
    {
        // Async counterpart of the overload above, passing a null icon.
        return self.AddAsyncMenuItem(caption, null, execute, canExecute, defineChildMenuItems);
    }
}
