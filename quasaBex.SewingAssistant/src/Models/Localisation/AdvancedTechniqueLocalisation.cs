/*
 * Holds an advanced technique's name, description, steps and category for one language code,
 * linked to AdvancedTechnique by foreign key; Description maps to the Desc column.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class AdvancedTechniqueLocalisation
{
    [ForeignKey(typeof(AdvancedTechnique))]
    public string AdvancedTechniqueID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }

    [Column("Desc")]
    public string Description { get; set; }
    public string Steps { get; set; }
    public string Category { get; set; }
}
