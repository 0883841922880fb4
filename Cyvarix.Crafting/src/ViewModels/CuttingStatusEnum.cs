/*
 * Tracks a cut item from not sent, through sending, to its send result and then completion.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;

namespace Cyvarix.Crafting.ViewModels;

public enum CuttingStatusEnum
{
    not_sent,
    next_one_to_send,
    sending_to_cutter,
    sent_nothing,
    sent_with_errors,
    sent_successfully,
    completed
}
