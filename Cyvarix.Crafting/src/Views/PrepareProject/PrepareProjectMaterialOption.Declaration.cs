using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class PrepareProjectMaterialOption
    : ContentPage
{
}
