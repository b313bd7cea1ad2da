namespace Priralin
{
	using System;

	/// <summary>
	/// A growable buffer of vertex elements (positions, uvs, indices, colours) that a draw call keeps and refills on
	/// every rebuild, so rebuilding makes no garbage but the final array.
	/// </summary>
	public class UIVEList<T>
	{
		private T[] items = new T[64];
		private int count = 0;

		public int Count { get { return count; } }

		public void Add(T item)
		{
			if(count == items.Length)
				Array.Resize(ref items, items.Length * 2);
			items[count++] = item;
		}

		public void Clear()
		{
			count = 0;
		}

		public T[] ToArray()
		{
			T[] array = new T[count];
			Array.Copy(items, array, count);
			return array;
		}
	}

} // namespace
