/*
 * Bounded list that keeps the most recently added items. Add appends an item and, once the count
 * exceeds MaxCacheSize, drops the oldest entry at index 0. The copy and remove helpers catch any
 * exception, break into an attached debugger, and then carry on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DalleVik.Portable.Models;

public class Cache<T>
{
	private int maxCacheSize;

	public List<T> CacheList { get; private set; }

	public int MaxCacheSize
	{
		get { return maxCacheSize; }
		set 
		{
			// Replacing the list drops every cached item whenever the size is set.
			maxCacheSize = value;
			CacheList = new List<T>(maxCacheSize);
		}
	}

	public Cache(int maxCacheSize)
	{
		if(maxCacheSize <= 0)
		{
			throw new ArgumentOutOfRangeException(nameof(maxCacheSize), "Cache size must be greater than 0.");
		}

		CacheList = new List<T>(this.maxCacheSize);
		this.maxCacheSize = maxCacheSize;
	}

	public void Add(T item)
	{
		if(item == null)
		{
			return;
		}

		CacheList.Add(item);

		// With a size of 3, adding a fourth item makes the count 4, so the item added first is
		// removed.
		if(CacheList.Count > maxCacheSize)
		{
			CacheList.RemoveAt(0);
		}
		
	}

    public void Clear()
    {
        CacheList.Clear();
    }

    public List<T> SafeCopyList()
    {
        var copy = new List<T>();

        try
        {
			copy = CacheList.ToList();
        }
        catch (Exception)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        return copy;
    }

    public void SafeRemoveItemFromList(T item)
    {
        try
        {
            CacheList.Remove(item);
        }
        catch (Exception)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
