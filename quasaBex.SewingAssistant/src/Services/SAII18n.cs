namespace quasaBex.SewingAssistant.Services
{
    /// <summary>
    /// Interface for the internationalization (I18n) service
    /// </summary> 
    public interface SAII18n
    {
        /// <summary>
        /// A null culture means the implementation picks its own default culture.
        /// </summary>
        string GetString(string keyName, System.Globalization.CultureInfo culture = null);

        string GetTwoCharLanguageCode(System.Globalization.CultureInfo culture = null);
    }
}
