/*
 * Keeps one first-in, first-out queue per priority inside a dictionary sorted by priority, so
 * Dequeue returns the oldest item of the lowest priority number. Count is tracked apart from the
 * inner queues. The class holds no lock of its own, so LancteService locks around every call.
 */
using System;
using System.Collections.Generic;

namespace ZentaTor.BriraTia.LANCTE.Service.Queue
{
	public class PrioritizedQueue<ItemType>
		where ItemType : IPrioritizedItem
	{
		private SortedDictionary<int, Queue<ItemType>> _innerDictionary = new SortedDictionary<int,Queue<ItemType>>();
		private int _totalItemCount = 0;

		public void Enqueue(ItemType item)
		{
			if (item == null)
			{
				throw new ArgumentNullException();
			}

			Queue<ItemType> queueForPriority = null;

			if (_innerDictionary.TryGetValue(item.Priority,out queueForPriority))
			{
				queueForPriority.Enqueue(item);
			}
			else
			{
				queueForPriority = new Queue<ItemType>();
				queueForPriority.Enqueue(item);
				_innerDictionary.Add(item.Priority,queueForPriority);
			}
			_totalItemCount++;
		}

		public ItemType Dequeue()
		{
			Queue<ItemType> queueForPriority = null;
			ItemType queueItem = default(ItemType);

			// The sorted keys start at the lowest priority, and the lookup for that first key
			// always succeeds, so the loop stops on its first pass.
			foreach (int key in _innerDictionary.Keys)
			{
				if (_innerDictionary.TryGetValue(key,out queueForPriority))
				{
					break;
				}
			}

			if (queueForPriority == null)
			{
				throw new InvalidOperationException("The queue is empty!");
			}

			queueItem = queueForPriority.Dequeue();
			
			// An emptied queue is dropped, so every key that remains still has an item.
			if (queueForPriority.Count == 0)
			{
				_innerDictionary.Remove(queueItem.Priority);
			}

			_totalItemCount--;

			return queueItem;
		}

		public int Count
		{
			get { return _totalItemCount; }
		}

		public void Clear()
		{
			_innerDictionary.Clear();
			_totalItemCount = 0;
		}
	}
}
