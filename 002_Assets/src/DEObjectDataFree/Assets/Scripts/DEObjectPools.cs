/*
 * Each pool is a stack under a lock: Get pops a pooled item or makes a new one, and Release pushes
 * it back.
 */
using System.Collections.Generic;

// Reusable arrays and lists for writing and reading DEObjectData, so that saving doesn't allocate every time.
public static class DEObjectPools
{
	public class ArrayPool<T>
	{
		Stack<T[]> pool = new Stack<T[]>();
		
		public T[] Get(int minLength)
		{
			lock(pool)
			{
				// Only the top array is checked, so a longer one deeper in the stack is not found,
				// and a returned array may be longer than minLength.
				if(pool.Count > 0 && pool.Peek().Length >= minLength)
					return pool.Pop();
			}
			return new T[minLength];
		}
		
		public void Release(T[] array)
		{
			lock(pool)
			{
				pool.Push(array);
			}
		}
	}
	
	public class ListPool<T>
	{
		Stack<List<T>> pool = new Stack<List<T>>();
		
		public List<T> Get()
		{
			lock(pool)
			{
				if(pool.Count > 0)
					return pool.Pop();
			}
			return new List<T>();
		}
		
		public void Release(List<T> list)
		{
			list.Clear();
			lock(pool)
			{
				pool.Push(list);
			}
		}
	}
	
	public static ArrayPool<KeyValuePair<int, string>> intStringKeyPairArrayPool = new ArrayPool<KeyValuePair<int, string>>();
	public static ListPool<byte> byteListPool = new ListPool<byte>();
}
