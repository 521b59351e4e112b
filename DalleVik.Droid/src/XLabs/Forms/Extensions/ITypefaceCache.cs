using Android.Graphics;

namespace XLabs.Forms.Extensions
{
	/// <summary>
	/// Interface ITypefaceCache
	/// </summary>
	public interface ITypefaceCache
	{
		/// <summary>
		/// Stores a Typeface in the cache, under the key.
		/// </summary>
		/// <param name="key">The key to find the Typeface.</param>
		/// <param name="typeface">The Typeface to store.</param>
		void StoreTypeface(string key, Typeface typeface);

		/// <summary>
		/// Removes the Typeface with the key from the cache.
		/// </summary>
		/// <param name="key">The key of the Typeface to remove.</param>
		void RemoveTypeface(string key);

		/// <summary>
		/// Returns a Typeface from the cache that's stored under the key.
		/// </summary>
		/// <param name="key">The key of the Typeface to retrieve.</param>
		/// <returns>The typeface if found in the cache; otherwise, null if not found.</returns>
		Typeface RetrieveTypeface(string key);
	}
}
