/*
 * Holds a fabric's name and description in one language, linked to Fabric by FabricID; Description
 * is stored in the Desc column.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class FabricLocalisation
{
    [ForeignKey(typeof(Fabric))]
    public string FabricID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }

    [Column("Desc")]
    public string Description { get; set; }
}
