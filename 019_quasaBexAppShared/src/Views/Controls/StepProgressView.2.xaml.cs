using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Controls;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Views.Controls;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StepProgressView : CollectionView
{
}
