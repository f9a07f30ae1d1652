/*
 * Keeps one shared instance per string Id in a dictionary, with each access taken under a lock on
 * that dictionary. GetOrCreate returns the stored instance or creates one, optionally of a
 * subtype, and stores it under the requested id. AddOrReplace and both Remove overloads let
 * callers swap out or drop entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace TalraNia
{
  public class Collector<T> where T : class, ICollectable, new()
  {
    private Dictionary<string, T> Library = new Dictionary<string, T>();

    public T Get(string id)
    {
      T item;
      lock (Library)
        Library.TryGetValue(id, out item);
      return item;
    }

    public T GetOrCreate(string id)
    {
      T item;
      GetOrCreate(id, out item);
      return item;
    }

    public bool GetOrCreate(string id, out T item)
    {
      return GetOrCreate<T>(id, out item);
    }

    /// <summary>
    /// Returns true only when it created a new U; a null id yields a null item and false, and an
    /// existing entry is returned as it is even when it is not a U.
    /// </summary>
    public bool GetOrCreate<U>(string id, out T item) where U : T, new()
    {
      if (id == null)
      {
        item = null;
        return false;
      }
      
      T stored;
      lock (Library)
      {
        if (Library.TryGetValue(id, out stored))
        {
          item = stored;
          return false;
        }
        
        // The new item's Id is set before it is added, so it is stored under the requested id.
        var newItem = new U();
        newItem.Id = id;
        stored = newItem;
        Library.Add(stored.Id, stored);
      }
      item = stored;
      return true;
    }
    
    public T AddOrReplace(T item)
    {
      if (item == null) return null;
      T replaced;
      
      lock (Library)
      {
        if (Library.TryGetValue(item.Id, out replaced))
          Library.Remove(item.Id);
        Library.Add(item.Id, item);
      }
      // The result is the item previously stored under the same Id, or null when there was none.
      return replaced;
    }
    
    public void Remove(string id)
    {
      lock (Library)
        Library.Remove(id);
    }
    
    /// <summary>
    /// Removes the item only while it is the one stored under its Id, so that a finalizer of
    /// another object with the same Id leaves the stored one in place.
    /// </summary>
    public void Remove(T item)
    {
      lock (Library)
        if (item.Id != null && Get(item.Id) == item)
          Library.Remove(item.Id);
    }
    
    public IEnumerable<T> GetEnumerable()
    {
      return Library.Values.AsEnumerable();
    }
  }
}
