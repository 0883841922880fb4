/*
 * Holds an accessory's name and description in one language, linked to Accessory by AccessoryID;
 * Description is stored in the Desc column.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class AccessoryLocalisation
{
    [ForeignKey(typeof(Accessory))]
    public string AccessoryID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }

    [Column("Desc")]
    public string Description { get; set; }
}
