/*
 * Provides a one-item collection for wrapping a single value, plus list helpers for stable
 * in-place sorting and constant-time unordered removal.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
  /// <summary>
  /// Acts as its own enumerator, so every GetEnumerator call shares one cursor. foreach calls
  /// Dispose at the end, which clears Value and marks the item consumed, so the instance yields its
  /// value only once unless Reset and Value are set again.
  /// </summary>
  public class SingleEnumerable<T> : IEnumerator<T>, IEnumerable<T>, ICollection<T>
  {
    public T Value;
    public bool FirstElement = true;

    public IEnumerator<T> GetEnumerator()
    {
      return this;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this;
    }

    public T Current
    {
      get { return Value; }
    }

    public void Dispose()
    {
      Value = default(T);
      FirstElement = false;
    }

    object System.Collections.IEnumerator.Current
    {
      get { return Value; }
    }

    public int Count
    {
      get { return 1; }
    }

    public bool IsReadOnly
    {
      get { return true; }
    }

    public bool MoveNext()
    {
      var result = FirstElement;
      FirstElement = false;
      return result;
    }

    public void Reset()
    {
      FirstElement = true;
    }

    public void Add(T item)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool Contains(T item)
    {
      throw new NotSupportedException();
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      throw new NotSupportedException();
    }

    public bool Remove(T item)
    {
      throw new NotSupportedException();
    }
  }

  public static partial class ContainerEx
  {
    public static SingleEnumerable<T> ToEnumerable<T>(this T value)
    {
      var result = new SingleEnumerable<T>();
      result.Value = value;
      return result;
    }

    /// <summary>
    /// Insertion sort: only elements strictly greater than the key shift right, so equal elements
    /// keep their order. [3,1,2] becomes [1,3,2] and then [1,2,3]. Cost grows with the square of
    /// the count.
    /// </summary>
    public static void StableSort<T>(this IList<T> list, Comparison<T> comparison)
    {
      if(list == null)
        throw new ArgumentNullException("list");

      if(comparison == null)
        throw new ArgumentNullException("comparison");

      int count = list.Count;
      for(int j = 1; j < count; ++j)
      {
        T key = list[j];

        int i = j - 1;
        for(; i >= 0 && comparison(list[i], key) > 0; --i)
          list[i + 1] = list[i];
        list[i + 1] = key;
      }
    }

    /// <summary>
    /// Overwrites index with the last element and drops the last slot, so order is not kept; the
    /// moved element is returned.
    /// </summary>
    public static T SwapErase<T>(this IList<T> list, int index)
    {
      var top = list[list.Count - 1];
      list[index] = top;
      list.RemoveAt(list.Count - 1);
      return top;
    }
  }
}
