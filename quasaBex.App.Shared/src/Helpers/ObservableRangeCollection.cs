namespace quasaBex.App.Shared.Helpers;

/// <summary>
/// The served MvvmHelpers collection (AddRange, ReplaceRange, RemoveRange, Replace with one
/// change notification) under the namespace the view models use.
/// </summary>
public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
{
    public ObservableRangeCollection() { }

    public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }
}
