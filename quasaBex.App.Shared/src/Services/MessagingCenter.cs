using System.Reflection;

// Under MAUI's own name, so that the calls written against it resolve here unchanged.
namespace Microsoft.Maui.Controls;

/// <summary>
/// The messaging of Microsoft.Maui.Controls.MessagingCenter, which MAUI 10 made internal: a message
/// reaches the subscribers of the same name, sender type and argument type (and source, when one
/// was given). Subscribers are held weakly; a callback that is a method of the subscriber itself
/// is kept by its method only, so a subscription does not keep its subscriber alive.
/// </summary>
public static class MessagingCenter
{
    private sealed record Subscription(WeakReference Subscriber, string Message, Type Sender, Type Args, object Source, MethodInfo Method, Delegate Callback)
    {
        public void Invoke(object[] values)
        {
            if (Callback != null)
                Callback.DynamicInvoke(values);
            else if (Subscriber.Target is { } target)
                Method.Invoke(target, values);
        }
    }

    private static readonly List<Subscription> _subscriptions = new();

    public static void Send<TSender>(TSender sender, string message) where TSender : class
        => Deliver(sender, message, typeof(TSender), null, [sender]);

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        => Deliver(sender, message, typeof(TSender), typeof(TArgs), [sender, args]);

    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        => Add(subscriber, message, typeof(TSender), null, callback, source);

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        => Add(subscriber, message, typeof(TSender), typeof(TArgs), callback, source);

    public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        => Remove(subscriber, message, typeof(TSender), null);

    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

    private static void Add(object subscriber, string message, Type sender, Type args, Delegate callback, object source)
    {
        var weak = callback.Target == subscriber;
        lock (_subscriptions)
            _subscriptions.Add(new Subscription(new WeakReference(subscriber), message, sender, args, source, callback.Method, weak ? null : callback));
    }

    private static void Remove(object subscriber, string message, Type sender, Type args)
    {
        lock (_subscriptions)
            _subscriptions.RemoveAll(s => !s.Subscriber.IsAlive || (s.Subscriber.Target == subscriber && s.Message == message && s.Sender == sender && s.Args == args));
    }

    private static void Deliver(object sender, string message, Type senderType, Type argsType, object[] values)
    {
        List<Subscription> matches;
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
            matches = _subscriptions.FindAll(s => s.Message == message && s.Sender == senderType && s.Args == argsType && (s.Source == null || s.Source == sender));
        }
        foreach (var s in matches)
        {
            // A callback may unsubscribe others that have not run yet.
            bool current;
            lock (_subscriptions)
                current = _subscriptions.Contains(s);
            if (current)
                s.Invoke(values);
        }
    }
}
