/*
 * Describes a selectable sewing resource with text, image and thumbnail fields and the machines it
 * applies to, all settable.
 */
using System.Collections.Generic;

namespace quasaBex.SewingAssistant.Models
{
    public interface ISewingResource
    {
        string ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string Image { get; set; }
        string Thumbnail { get; set; }
        List<Machine> Machines { get; set; } 
        bool IsSelected { get; set; }

    }
}
