/*
 * Queues an action to run on the main UI thread.
 */
using System;

namespace Cyvarix.Crafting.Services;

public interface IXamarinFormsDevice
{
    void BeginInvokeOnMainThread(Action action);
}
