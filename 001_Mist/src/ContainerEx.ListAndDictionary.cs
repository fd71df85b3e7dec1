using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Mist
{
  public static partial class ContainerEx
  {
    // convenience methods for using lists as stacks
    public static void Push<T>(this List<T> list, T value)
    {
      list.Add(value);
    }

    public static void Pop<T>(this List<T> list)
    {
      list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Looks at the value at the specified index. If the index is negative,
    /// it will look at the count + index ex: Peek(-1) will return the end.
    /// </summary>
    public static T Peek<T>(this List<T> list, int index)
    {
      // Negative indexes count from the end, so -1 is the last item and -2 the one before it.
      if(index < 0)
        return list[list.Count + index];

      return list[index];
    }

    public static T Peek<T>(this List<T> list)
    {
      return list[list.Count - 1];
    }

    public static void AppendNullableList<T>(this ConcurrentBag<T> bag, List<T> list)
    {
      if(list != null)
      {
        int count = list.Count;
        for(int i = 0; i < count; ++i)
          bag.Add(list[i]);
      }
    }

    /// <summary>
    /// Adds a key to the dictionary if it doesn't already exist. The key will have
    /// a default value (null for reference values).
    /// </summary>
    public static void AddDefaultValue<Key, Value>(this IDictionary<Key, Value> container, Key key)
    {
      if(!container.ContainsKey(key))
        container.Add(key, default(Value));
    }

    /// <summary>
    /// Returns the value found in the dictionary if it exists, otherwise stores the specified
    /// value in the dictionary and returns it.
    /// </summary>
    public static Value GetOrInsert<Key, Value>(this IDictionary<Key, Value> container, Key key, Value value)
    {
      Value result;
      if(!container.TryGetValue(key, out result))
      {
        result = value;
        container.Add(key, value);
      }

      return result;
    }

    /// <summary>
    /// Returns the value found in the dictionary if it exists, otherwise stores the a constructed element
    /// in the dictionary and returns it.
    /// </summary>
    public static Value GetOrInsertNew<Key, Value>(this IDictionary<Key, Value> container, Key key) where Value : new()
    {
      Value result;
      if(!container.TryGetValue(key, out result))
      {
        result = new Value();
        container.Add(key, result);
      }

      return result;
    }

    public static Value GetOrDefault<Key, Value>(this IDictionary<Key, Value> container, Key key, Value defaultValue = default(Value))
    {
      Value result;
      if(!container.TryGetValue(key, out result))
        return defaultValue;

      return result;
    }

    /// <summary>
    /// Grows by adding default(T), setting Capacity first to avoid repeated reallocation, or
    /// shrinks by removing from the end.
    /// </summary>
    public static void Resize<T>(this List<T> container, int size)
    {
      var currentCount = container.Count;
      var valueDiff = size - currentCount;

      if(valueDiff == 0)
        return;

      if(size > currentCount)
      {
        if(container.Capacity < size)
          container.Capacity = size;

        for(int i = 0; i < valueDiff; ++i)
          container.Add(default(T));
      }
      else
      {
        container.RemoveRange(currentCount + valueDiff, -valueDiff);
      }
    }

    /// <summary>
    /// Divides the input enumerate into groups of a max size.
    /// </summary>
    public static List<List<T>> DivideIntoGroups<T>(IEnumerable<T> input, int count, int maxGroups)
    {
      // Group size is count / maxGroups rounded up. For example, 10 items with a maximum of 3
      // groups gives sizes 4, 4 and 2.
      var groupSize = (int)Math.Ceiling((double)count / (double)maxGroups);

      List<List<T>> children = new List<List<T>>();
      List<T> currentGroup = null;
      int counter = 0;
      int currentGroupCount = 0;
      foreach(var item in input)
      {
        ++counter;
        ++currentGroupCount;

        if(currentGroup == null)
        {
          currentGroup = new List<T>();
          children.Add(currentGroup);
        }

        currentGroup.Add(item);

        if(currentGroupCount == groupSize)
        {
          currentGroupCount = 0;
          currentGroup = null;
        }
      }

      // count must equal the number of items enumerated, because groupSize was derived from it.
      if(counter != count)
        throw new Exception("The item count in the enumerable did not match the user given parameter 'count'");

      return children;
    }
  }
}
