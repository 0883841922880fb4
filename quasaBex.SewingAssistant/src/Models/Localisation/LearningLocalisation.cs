/*
 * Holds a learning item's name, steps and category in one language, linked to Learning through the
 * LearningID foreign key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation;

public class LearningLocalisation
{
    [ForeignKey(typeof(Learning))]
    public string LearningID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }
    public string Steps { get; set; }
    public string Category { get; set; }
}
