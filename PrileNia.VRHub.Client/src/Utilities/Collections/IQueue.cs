/*
 * Minimal queue contract: count, clear, enqueue and dequeue of items.
 */
namespace PrileNia.VRHub.Client.Utilities.Collections
{
	public interface IQueue<T>
	{
		int Count { get; }

		void Clear();

		void Enqueue(T item);

		T Dequeue();
	}
}
