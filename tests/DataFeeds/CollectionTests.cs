using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Utils.Xaml.Collections;
using Xunit;

namespace Tests.DataFeeds
{
	public class CollectionTests
	{
		// 002's ThreadSafeObservableCollection, which 003's statistics fill: changes made on a
		// worker thread show at once to readers off the UI thread and reach listeners, in order, at the next flush.
		[Fact]
		public void WorkerThreadChangesReachListenersInOrder()
		{
			var list = new ThreadSafeObservableCollection<int>();
			var events = new List<string>();
			list.CollectionChanged += (s, e) =>
			{
				lock (events)
					events.Add(e.Action + (e.Action == NotifyCollectionChangedAction.Reset ? "" : " " + (e.NewItems ?? e.OldItems)[0]));
			};

			Task.Run(() =>
			{
				list.Add(1);
				list.Add(new[] { 2, 3 });
				// An item that is not in the list raises no event.
				list.Remove(9);
				list.Remove(1);
			}).Wait();
			Assert.Equal(new[] { 2, 3 }, list);

			Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 5; }, 5000));
			Assert.Equal(new[] { "Reset", "Add 1", "Add 2", "Add 3", "Remove 1" }, events);
		}
	}
}
