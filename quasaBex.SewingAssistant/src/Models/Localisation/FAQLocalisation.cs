/*
 * A per-language FAQ entry holding name, steps and keywords, tied to an FAQ by FAQID.
 */
namespace quasaBex.SewingAssistant.Models.Localisation;

public class FAQLocalisation
{
    public string FAQID { get; set; }
    public string LanguageCode { get; set; }
    public string Name { get; set; }
    public string Steps { get; set; }
    public string Keywords { get; set; }
}
