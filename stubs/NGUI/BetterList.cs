// Stand-in for NGUI's BetterList<T>: the list type of UIPanel.drawCalls (size and index).
using System.Collections.Generic;

public class BetterList<T>
{
    private readonly List<T> _items = new List<T>();

    public int size { get { return _items.Count; } }

    public T this[int i] { get { return _items[i]; } }

    public void Add(T item)
    {
        _items.Add(item);
    }

    public void Clear()
    {
        _items.Clear();
    }
}
