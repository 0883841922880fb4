/*
 * Holds a stitch's name and description in one language, linked to Stitch by StitchID; Description
 * is stored in the Desc column.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class StitchLocalisation
{
    [ForeignKey(typeof(Stitch))]
    public string StitchID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }

    [Column("Desc")]
    public string Description { get; set; }
}
