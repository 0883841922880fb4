/*
 * Renders a list of category nodes as a vertical column of tappable rounded rows and highlights
 * the selected one. Assigning DataSource rebuilds every row. Tapping a row marks its node as
 * selected by id, rebuilds the rows and passes the node to the page view model. That view model
 * comes from the binding context, and picking it up also starts its left-panel setup. Colors are
 * set when a row is built and are not bound, so a change of selection only shows after a full
 * rebuild.
 */
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using System.Collections.Generic;
using System.Linq;

namespace Cyvarix.Crafting.Views.Controls
{
    public class LibraryPanelNodeView : ContentView
    {
        /// <summary>
        /// Holds the first binding context that is a CraftingMachineLibraryPageViewModel and keeps
        /// it after that; it stays null until one arrives, so taps are handled without reporting.
        /// </summary>
        private CraftingMachineLibraryPageViewModel viewModel;

        public static readonly BindableProperty DataSourceProperty =
        BindableProperty.Create(
            "DataSource",
            typeof(List<CategoryNodeModel>),
            typeof(LibraryPanelNodeView),
            propertyChanged: OnDataSourceChanged);

        public List<CategoryNodeModel> DataSource
        {
            get { return (List<CategoryNodeModel>)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }


        /// <summary>
        /// Width budget for every row: the indent is taken out of it, so indented and unindented
        /// rows end at the same right edge.
        /// </summary>
        private int staticWidthUnits;
        /// <summary>
        /// A single recognizer is shared by every row, so the handler finds the tapped node from
        /// the sender's binding context.
        /// </summary>
        private TapGestureRecognizer nodeTapGestureRecognizer;
        private VerticalStackLayout ParentLayout;


        public LibraryPanelNodeView()
        {
            staticWidthUnits = 300;
            nodeTapGestureRecognizer = new TapGestureRecognizer();
            ParentLayout = new VerticalStackLayout() { Margin = new Thickness(0), Padding = new Thickness(0) };
            Content = ParentLayout;
            nodeTapGestureRecognizer.Tapped += NodeTapGestureRecognizer_Tapped;
        }

        private void NodeTapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
        {
            // The sender is the Border built in GetNodeBorder, whose BindingContext is its
            // CategoryNodeModel.
            var node = (sender as Border)?.BindingContext as CategoryNodeModel;
            UpdateDataSource(node);
            viewModel?.LeftPanelNodeSelected(node);
        }

        private void UpdateDataSource(CategoryNodeModel? data)
        {
            // Sets IsSelected on the node whose id matches and clears it on all others. If two
            // nodes share that id, both end up selected.
            var list = DataSource.Select(x => { if (x.id == data.id) { x.IsSelected = true; } else { x.IsSelected = false; } return x; }).ToList();
            // The list above holds the same node objects, so clearing DataSource and refilling it
            // keeps them. Changing the list in place does not fire OnDataSourceChanged, which is
            // why the rows are rebuilt explicitly.
            DataSource.Clear();
            DataSource.AddRange(list);
            BuildLayoutView();
        }

        private static void OnDataSourceChanged(BindableObject bindable,
                                                           object oldValue,
                                                           object newValue)
        {

            var studentListView = bindable as LibraryPanelNodeView;
            if (studentListView != null)
            {
                studentListView.BuildLayoutView();
            }
        }

        private void BuildLayoutView()
        {
            // With a null or empty source, whatever rows were built before stay on screen.
            if (DataSource == null || DataSource.Count == 0)
            {
                return;
            }
            ParentLayout.Clear();
            foreach (var item in DataSource)
            {
                Border nodeBorder = GetNodeBorder(item);
                // Default items sit flush left and the others are indented 50. For example, 300 -
                // 50 gives an indented row a minimum width of 250.
                var indentAmount = item.IsDefaultItem ? 0 : 50;
                HorizontalStackLayout innerHSL = new HorizontalStackLayout() { Padding = new Thickness(indentAmount, 0, 0, 0) };
                nodeBorder.MinimumWidthRequest = staticWidthUnits - indentAmount;
                nodeBorder.GestureRecognizers.Add(nodeTapGestureRecognizer);
                innerHSL.Add(nodeBorder);
                ParentLayout.Add(innerHSL);
            }
        }

        private Border GetNodeBorder(CategoryNodeModel node)
        {
            var border = new Border();
            border.BindingContext = node;
            border.Stroke = Colors.Transparent;
            border.Background = GetNodeBackGround(node);
            border.Margin = new Thickness(0);
            border.Padding = new Thickness(5, 10, 5, 10);
            border.StrokeThickness = 2;
            border.HorizontalOptions = LayoutOptions.Fill;
            border.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(10, 10, 10, 10) };
            var label = new Label() { Text = node.name, TextColor = GetLabelTextColor(node.IsSelected) };
            // WinUI uses 14, iOS uses 16, and every other platform uses 18.
            label.FontSize = DeviceInfo.Platform == DevicePlatform.WinUI ? 14 : DeviceInfo.Platform == DevicePlatform.iOS ? 16 : 18;
            label.FontAttributes = FontAttributes.None;
            CursorBehavior.SetCursor(label, CursorIcon.Link);
            label.VerticalOptions = LayoutOptions.Center;
            // The id is built from the node name, so two nodes with the same name get the same
            // AutomationId.
            label.AutomationId = "Automation_id_" + node.name;
            border.Content = label;
            return border;
        }

        private Microsoft.Maui.Graphics.Color GetNodeBackGround(CategoryNodeModel item)
        {
            // The AppColors value is the fallback. An application resource with the matching key
            // replaces it when one exists.
            var selectedColor = item.IsSelected ? AppColors.EmbroideryMenuButtonIconColor : AppColors.EmbroideryPanelColor;
            if (item.IsSelected)
            {
                if (Application.Current.Resources.TryGetValue("EmbroideryMenuButtonIconColor", out object colorSelected))
                {
                    selectedColor = (Color)colorSelected;
                }
            }
            else
            {
                if (Application.Current.Resources.TryGetValue("EmbroideryPanelColor", out object colorUnSelected))
                {
                    selectedColor = (Color)colorUnSelected;
                }
            }
            return selectedColor;
        }

        private Color GetLabelTextColor(bool selectedFlag)
        {
            if (!selectedFlag)
            {
                return AppColors.PrimaryTextColor;
            }

            return AppColors.EmbroideryMenuButtonActiveIconColor;


        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only the first view model that arrives is stored, yet every later binding-context
            // change runs SetUpLeftPanel again on that stored instance.
            if (viewModel == null)
            {
                viewModel = this.BindingContext as CraftingMachineLibraryPageViewModel;
            }
            if (viewModel != null)
            {
                await viewModel.SetUpLeftPanel();
            }
        }

    }
}
