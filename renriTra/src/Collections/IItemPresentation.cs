/*
 * Two calls through which items of type T are added or removed.
 */
namespace renriTra.Collections
{
    public interface IItemPresentation<T>
    {
        void AddItem(T item);
        void RemoveItem(T item);
    }
}
