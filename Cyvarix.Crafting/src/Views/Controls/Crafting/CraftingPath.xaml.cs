/*
 * Exposes three crafting actions on a .NET MAUI view as bindable properties. Hole making and hole
 * breaking each pair a bool availability flag with an ICommand, and the border action pairs
 * visibility and enablement flags with a navigation command. Each CLR property is a thin wrapper
 * over a static BindableProperty, so bindings, styles and code all read and write the same stored
 * value through GetValue and SetValue. No registration declares a default, binding mode, change
 * callback or validation, so values are stored as given and nothing in this class reacts to them.
 */
using System.Windows.Input;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingPathView : ContentView
{
        
        #region MakeHoles
        #region IsMakeHolesAvailable
        /// <summary>
        /// Identifies the <see cref="IsMakeHolesAvailable"/> bindable property.
        /// </summary>
        public static readonly BindableProperty IsMakeHolesAvailableProperty = BindableProperty.Create(
            nameof(IsMakeHolesAvailable),
            typeof(bool),
            typeof(CraftingPathView));

        /// <summary>
        /// BindableProperty.Create is given no default value, so this reads false until something
        /// sets it, and the unboxing cast in the getter never meets null.
        /// </summary>
        public bool IsMakeHolesAvailable
        {
            // The property is registered under nameof of this wrapper, and bindings find it by
            // that name, so renaming the wrapper also changes the name bindings must use.
            get => (bool)GetValue(IsMakeHolesAvailableProperty);
            set => SetValue(IsMakeHolesAvailableProperty, value);
        }
        #endregion
        #region MakeHolesCommand
        /// <summary>
        /// Identifies the <see cref="MakeHolesCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty MakeHolesCommandProperty = BindableProperty.Create(
            nameof(MakeHolesCommand),
            typeof(ICommand),
            typeof(CraftingPathView));

        /// <summary>
        /// Unset, this returns null, so anything that invokes it must cope with a missing command.
        /// </summary>
        public ICommand MakeHolesCommand
        {
            get => (ICommand)GetValue(MakeHolesCommandProperty);
            set => SetValue(MakeHolesCommandProperty, value);
        }
        #endregion
        #endregion
        #region BreakOutHoles
        #region IsBreakOutHolesAvailable
        /// <summary>
        /// Identifies the <see cref="IsBreakOutHolesAvailable"/> bindable property.
        /// </summary>
        public static readonly BindableProperty IsBreakOutHolesAvailableProperty = BindableProperty.Create(
            nameof(IsBreakOutHolesAvailable),
            typeof(bool),
            typeof(CraftingPathView));

        /// <summary>
        /// Reads false until set, the same as the other flags in this view.
        /// </summary>
        public bool IsBreakOutHolesAvailable
        {
            get => (bool)GetValue(IsBreakOutHolesAvailableProperty);
            set => SetValue(IsBreakOutHolesAvailableProperty, value);
        }
        #endregion
        #region BreakOutHolesCommand
        /// <summary>
        /// Identifies the <see cref="BreakOutHolesCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty BreakOutHolesCommandProperty = BindableProperty.Create(
            nameof(BreakOutHolesCommand),
            typeof(ICommand),
            typeof(CraftingPathView));

        /// <summary>
        /// Null until a command is bound or assigned.
        /// </summary>
        public ICommand BreakOutHolesCommand
        {
            get => (ICommand)GetValue(BreakOutHolesCommandProperty);
            set => SetValue(BreakOutHolesCommandProperty, value);
        }
        #endregion
        #endregion
        #region IsAddBorderPathElementVisible
        /// <summary>
        /// Identifies the <see cref="IsAddBorderPathElementVisible"/> bindable property.
        /// </summary>
        public static readonly BindableProperty IsAddBorderPathElementVisibleProperty = BindableProperty.Create(
            nameof(IsAddBorderPathElementVisible),
            typeof(bool),
            typeof(CraftingPathView));

        /// <summary>
        /// Stored apart from IsAddBorderPathElementEnabled, so the element's shown state and
        /// enabled state can be set on their own, for example visible but disabled.
        /// </summary>
        public bool IsAddBorderPathElementVisible
        {
            get => (bool)GetValue(IsAddBorderPathElementVisibleProperty);
            set => SetValue(IsAddBorderPathElementVisibleProperty, value);
        }
        #endregion
        #region IsAddBorderPathElementEnabled
        /// <summary>
        /// Identifies the <see cref="IsAddBorderPathElementEnabled"/> bindable property.
        /// </summary>
        public static readonly BindableProperty IsAddBorderPathElementEnabledProperty = BindableProperty.Create(
            nameof(IsAddBorderPathElementEnabled),
            typeof(bool),
            typeof(CraftingPathView));

        public bool IsAddBorderPathElementEnabled
        {
            get => (bool)GetValue(IsAddBorderPathElementEnabledProperty);
            set => SetValue(IsAddBorderPathElementEnabledProperty, value);
        }
        #endregion
        #region NavigateAddBorderInPathAndImage
        /// <summary>
        /// Identifies the <see cref="NavigateAddBorderInPathAndImage"/> bindable property.
        /// </summary>
        public static readonly BindableProperty NavigateAddBorderInPathAndImageProperty = BindableProperty.Create(
            nameof(NavigateAddBorderInPathAndImage),
            typeof(ICommand),
            typeof(CraftingPathView));

        /// <summary>
        /// Unlike the other two commands, this name has no Command suffix, and bindings must use it
        /// exactly as written. It is null until set.
        /// </summary>
        public ICommand NavigateAddBorderInPathAndImage
        {
            get => (ICommand)GetValue(NavigateAddBorderInPathAndImageProperty);
            set => SetValue(NavigateAddBorderInPathAndImageProperty, value);
        }
        #endregion
}
