/*
 * Holds a part list's steps text in one language, linked to PartList through the PartListID
 * foreign key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class PartListLocalisation
{
    [ForeignKey(typeof(PartList))]
    public string PartListID { get; set; }
    public string LanguageCode { get; set; }
    public string Steps { get; set; }
}
