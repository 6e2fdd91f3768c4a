using System.Collections.ObjectModel;

namespace LORRIVEX.EcoLockConfigurator.Common;

public static class ObservableCollectionExtensions
{
    /// <summary>
    /// Puts the items of the collection in their natural order (IComparable), in place, so
    /// bindings to the collection stay valid.
    /// </summary>
    public static void SortObservableCollection<T>(this ObservableCollection<T> collection) where T : IComparable<T>
    {
        var sorted = collection.OrderBy(x => x).ToList();
        collection.Clear();
        sorted.ForEach(collection.Add);
    }
}
