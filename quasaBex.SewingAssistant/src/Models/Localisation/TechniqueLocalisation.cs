/*
 * Holds a technique's name and description in one language, linked to Technique through the
 * TechniqueID foreign key.
 */
using SQLite;
using quasaBex.SewingAssistant.Models;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models.Localisation
{
    public class TechniqueLocalisation
    {
        [ForeignKey(typeof(Technique))]
        public string TechniqueID { get; set; }
        public string LanguageCode { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// It is stored in the Desc column, the same as Technique.Description.
        /// </summary>
        [Column("Desc")]
        public string Description { get; set; }
    }
}
