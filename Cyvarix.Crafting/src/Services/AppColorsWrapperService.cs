/*
 * Exposes the static AppColors values through an IAppColorsWrapperService instance, which the
 * Dependency attribute registers so DependencyService can resolve it. Each method returns the
 * matching AppColors member unchanged, which lets callers that only see the interface read theme
 * colours without referencing AppColors directly.
 */
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Models;

[assembly: Dependency(typeof(AppColorsWrapperService))]
namespace Cyvarix.Crafting.Services
{
    public class AppColorsWrapperService : IAppColorsWrapperService
    {
        /// <summary>
        /// Passes the key straight to AppColors.GetColor; what happens for an unknown key is
        /// decided there.
        /// </summary>
        public Color GetColor(string key)
        {
            return AppColors.GetColor(key);
        }

        public Color GetEmbroideryMenuButtonActiveIconColor()
        {
            return AppColors.EmbroideryMenuButtonActiveIconColor;
        }

        public Color GetEmbroideryMenuButtonIconColor()
        {
            return AppColors.EmbroideryMenuButtonIconColor;
        }

        public Color GetEmbroideryPanelColor()
        {
            return AppColors.EmbroideryPanelColor;
        }

        public Color GetPanelButtonBorder()
        {
            return AppColors.PanelButtonBorder;
        }

        public Color GetPanelButtonPressedBackground()
        {
            return AppColors.PanelButtonPressedBackground;
        }

        public Color GetPanelButtonPressedText()
        {
            return AppColors.PanelButtonPressedText;
        }

        public Color GetPrimaryTextColor()
        {
            return AppColors.PrimaryTextColor;
        }

        public Color GetWizardBackground()
        {
            return AppColors.WizardBackground;
        }
    }
}
