using System;

namespace Priority_Queue
{
	/// <summary>
	/// A queue with a fixed node capacity.
	/// </summary>
	interface IFixedSizePriorityQueue<TItem, in TPriority> : IPriorityQueue<TItem, TPriority> where TPriority : IComparable<TPriority>
	{
		/// <summary>
		/// Resize the queue so no node exceeds this count. Discards lower priority overflow
		/// </summary>
		void Resize(int maxNodes);

		/// <summary>
		/// The node count the queue is currently sized for.
		/// </summary>
		int MaxSize { get; }
	}
}
