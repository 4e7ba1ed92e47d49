/// <summary>
/// Random collections of UnityRandom.
/// </summary>
public static class URandom
{
	/// <summary>
	/// Hands out the items in random order; once all have been handed out, starts a new round.
	/// </summary>
	public class ShuffleBagCollection<T>
	{
		private UnityRandom _random;
		private T[] _items;
		private int _left;

		public ShuffleBagCollection(UnityRandom random, T[] items)
		{
			_random = random;
			_items = (T[])items.Clone();
			_left = _items.Length;
		}

		public T Next()
		{
			if (_left == 0)
				_left = _items.Length;

			int idx = _random.Range(0, _left);
			_left--;
			T item = _items[idx];
			_items[idx] = _items[_left];
			_items[_left] = item;
			return item;
		}
	}
}
