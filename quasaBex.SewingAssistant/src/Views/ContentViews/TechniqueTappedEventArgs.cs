/*
 * Event data for SewingTechniqueView's TechniqueTapped event, holding a Technique that is fixed at
 * construction.
 */
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public class TechniqueTappedEventArgs : EventArgs
{
    public Technique Technique { get; }

    public TechniqueTappedEventArgs(Technique technique)
    {
        Technique = technique;
    }
}
