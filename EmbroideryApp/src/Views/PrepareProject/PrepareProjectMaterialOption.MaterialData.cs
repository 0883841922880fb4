/*
 * Once the page is built, replaces each grid row's second-child label text with the result of
 * GetMaterialByText for that text, leaving rows whose second child is a BoardMaterial unchanged.
 */
using CraftingMaterial;
using quasaBex.Crafting.Document;

namespace EmbroideryApp.Views.PrepareProject;

public partial class PrepareProjectMaterialOption : ContentPage
{
    public PrepareProjectMaterialOption()
    {
        InitializeComponent();
        // The task is discarded, so the constructor returns before any label text changes.
        _ = GetMaterialData();
    }

    private async Task GetMaterialData()
    {
        foreach (var child in StackLayoutMaterials.Children)
        {
            if (child is Grid gridChild)
            {
                // A BoardMaterial in the second slot is skipped; anything else there is cast to
                // Label.
                if (gridChild.Children[1].GetType() == typeof(BoardMaterial))
                {
                }
                else
                {
                    (gridChild.Children[1] as Label).Text = await GetMaterialByText((gridChild.Children[1] as Label).Text);
                }
            }
        }
    }
}
