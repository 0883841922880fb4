/*
 * Holds preference key names; LanguageEasterEgg reads this one to switch on decorated text.
 */
namespace quasaBex.SewingAssistant.Services;

public class PreferencesKeys
{
	public const string language_dev_default_display = "language_dev_default_display";
}
