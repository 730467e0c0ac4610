/*
 * Checks the event-raising collections, NList's change callback, two-key lookup in PairDictionary,
 * the sort order and equality of pairs, the EqualsTo dictionary comparison, and TimedLock's
 * timeout. Each test builds its own objects, so no test depends on another's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solvelin;
using Solvelin.Ace;
using Xunit;

namespace Mzi.Tests
{
	/// <summary>
	/// This empty subclass closes the generic type over Item so the test can create and subscribe
	/// to it.
	/// </summary>
	public class EventItems : AceCollectionWithEvents<Item>
	{
	}

	public class EventNames : CollectionWithEvents<string>
	{
	}

	public class CollectionTests : TestBase
	{
		[Fact]
		public void CollectionsReportEachChangeBeforeAndAfter()
		{
			var log = new List<string>();
			var items = new EventItems();
			// Only some events are subscribed, so the expected log lists just those events plus
			// "changed" for PropertyChanged.
			items.BeforeInsert += (s, e) => log.Add("before insert " + e.Item.Name + " at " + e.Index);
			items.AfterInsert += (s, e) => log.Add("after insert " + items.Count);
			// The handler reads items[e.Index], which still returns the old item. The expected "a
			// to b" therefore shows that BeforeChange fires before the replacement is stored.
			items.BeforeChange += (s, e) => log.Add("before change " + items[e.Index].Name + " to " + e.Item.Name);
			items.AfterRemove += (s, e) => log.Add("after remove " + e.Item.Name);
			items.AfterClear += (s, e) => log.Add("after clear " + items.Count);
			items.PropertyChanged += (s, e) => log.Add("changed");
			var a = new Item { Name = "a" };

			items.Add(a);
			items[0] = new Item { Name = "b" };
			// Item a was replaced by b, so this remove fails, and the expected log has no entry
			// between "changed" and "after remove b".
			Assert.False(items.Remove(a));
			Assert.True(items.Remove(items[0]));
			items.Add(a);
			items.Clear();

			// Trace: Add(a) gives three entries, the setter two, the successful Remove two, the
			// second Add three, and Clear two, which makes twelve.
			Assert.Equal(new[] { "before insert a at 0", "after insert 1", "changed", "before change a to b", "changed",
				"after remove b", "changed", "before insert a at 0", "after insert 1", "changed", "after clear 0", "changed" }, log);
		}

		[Fact]
		public void PlainCollectionsReportWithoutPropertyChanges()
		{
			var log = new List<string>();
			var names = new EventNames();
			// The expected "remove 0 null" shows that RemoveAt reports the index with no item,
			// hence the ?? fallback.
			names.BeforeRemove += (s, e) => log.Add("remove " + e.Index + " " + (e.Item ?? "null"));
			names.AfterInsert += (s, e) => log.Add("insert " + e.Item);
			var notices = 0;
			var list = new NList<int>((s, e) => notices++) { 1, 2 };

			names.Add("x");
			names.RemoveAt(0);
			list[0] = 5;
			list.Remove(2);
			list.Clear();

			Assert.Equal(new[] { "insert x", "remove 0 null" }, log);
			// The five notices are the initializer's two Adds, the set of list[0], Remove(2) and
			// Clear, one each.
			Assert.Equal(5, notices);
		}

		[Fact]
		public void PairDictionaryFindsValuesByBothKeys()
		{
			// Entries are keyed by the pair, and the first key may be null.
			var dictionary = new PairDictionary<string, int, string>();
			dictionary.Add("a", 1, "a1");
			// The indexer setter adds ("a", 2) where Add would be needed otherwise; only a second
			// Add of an existing pair is expected to throw.
			dictionary["a", 2] = "a2";
			dictionary.Add(null, 1, "null1");

			string value;
			Assert.True(dictionary.TryGetValue("a", 2, out value));
			Assert.Equal("a2", value);
			Assert.Equal("null1", dictionary[null, 1]);
			Assert.False(dictionary.ContainsKey("a", 3));
			Assert.Throws<ArgumentException>(() => dictionary.Add("a", 1, "again"));
			Assert.True(dictionary.Remove("a", 1));
			Assert.False(dictionary.Remove("a", 1));
			// After ("a", 1) is removed, the keys left are ("a", 2) and (null, 1), so the count is
			// 2.
			Assert.Equal(2, dictionary.Keys.Count);
		}

		[Fact]
		public void PairsCompareByFirstThenSecondWithNullsFirst()
		{
			var pairs = new List<CPair<string, string>>
			{
				new CPair<string, string>("b", "a"),
				new CPair<string, string>("a", "z"),
				new CPair<string, string>(null, "q"),
				new CPair<string, string>("a", null)
			};

			pairs.Sort();

			// The expected order sorts by One with null first, then by Two with null first, so
			// ("a", null) comes before ("a", "z").
			Assert.Equal(new[] { "null q", "a null", "a z", "b a" }, pairs.Select(p => (p.One ?? "null") + " " + (p.Two ?? "null")));
			// Pairs and triplets are expected to compare by value, nulls included.
			Assert.Equal(new Pair<string, int>("x", 1), new Pair<string, int>("x", 1));
			Assert.NotEqual(new Pair<string, int>("x", 1), new Pair<string, int>("x", 2));
			Assert.Equal(new Triplet<int, int, string>(1, 2, null), new Triplet<int, int, string>(1, 2, null));
		}

		[Fact]
		public void DictionariesAreEqualWithTheSameKeysAndValues()
		{
			var a = new Dictionary<string, string> { { "k", "v" }, { "n", null } };

			// Equality ignores insertion order and compares null values as well.
			Assert.True(a.EqualsTo(new Dictionary<string, string> { { "n", null }, { "k", "v" } }));
			Assert.False(a.EqualsTo(new Dictionary<string, string> { { "k", "v" }, { "n", "x" } }));
			Assert.False(a.EqualsTo(new Dictionary<string, string> { { "k", "v" }, { "m", null } }));
			Assert.False(a.EqualsTo(new Dictionary<string, string> { { "k", "v" } }));
			Assert.False(a.EqualsTo(null));
			// EqualsTo can be called on a null reference because it must be an extension method;
			// two nulls count as equal.
			Assert.True(((Dictionary<string, string>)null).EqualsTo(null));
		}

		[Fact]
		public void HeldLockTimesOut()
		{
			var target = new object();
			using (var held = new ManualResetEventSlim())
			using (var release = new ManualResetEventSlim())
			{
				// The holder thread keeps the lock until release is set.
				var holder = new Thread(() =>
				{
					using (TimedLock.Lock(target))
					{
						held.Set();
						release.Wait();
					}
				});
				holder.Start();
				// Waiting here makes sure the lock is held before the timed attempt; without it
				// the attempt could win the race and not throw.
				held.Wait();

				Assert.Throws<LockTimeoutException>(() => TimedLock.Lock(target, TimeSpan.FromMilliseconds(100)));
				release.Set();
				// Join makes sure the holder's using block has released the lock before the last
				// attempt, which must then succeed within its 100 ms.
				holder.Join();
			}
			using (TimedLock.Lock(target, TimeSpan.FromMilliseconds(100)))
			{
			}
		}
	}
}
