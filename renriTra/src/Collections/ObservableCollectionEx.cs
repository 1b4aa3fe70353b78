/*
 * The library's observable collection, used where a list bound to an items control grows after it
 * is shown.
 */
using System.Collections.ObjectModel;

namespace renriTra.Collections
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
    }
}
