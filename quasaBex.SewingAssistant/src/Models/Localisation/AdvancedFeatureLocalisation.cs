/*
 * Holds an advanced feature's name, steps and category in one language, linked to AdvancedFeature
 * through the AdvancedFeatureID foreign key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class AdvancedFeatureLocalisation
{
    [ForeignKey(typeof(AdvancedFeature))]
    public string AdvancedFeatureID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }
    public string Steps { get; set; }
    public string Category { get; set; }
}
