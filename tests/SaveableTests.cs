/*
 * Round-trip tests for attribute-driven XML saving: small model types mark properties with
 * Saveable, SaveAsElement, DefaultValue and DependsOn, and each test builds an object, turns it
 * into an element and checks the result. Most tests go through RoundTrip, which rewrites one
 * shared file on each call. The others inspect the element directly, or check duplicate handling,
 * case-insensitive names and cloning.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Solvelin.Ace;
using Solvelin.Ace.Util;
using Xunit;

namespace Mzi.Tests
{
	public class Item : MziObjectNoId
	{
		[Saveable]
		public string Name { get; set; }
	}

	public class ItemCollection : AceCollection<Item>
	{
	}

	public class Strings : AceCollection<string>
	{
	}

	public class Numbers : AceCollection<int>
	{
	}

	public class Items : AceList<Item>
	{
	}

	public class AnonymousItems : AnonymousAceCollection<Item>
	{
	}

	[SaveAsElement]
	public class Part : MziObjectNoId
	{
		[Saveable]
		public int Size { get; set; }
	}

	public enum Mood
	{
		Calm,
		Angry
	}

	public class Document : MziObjectNoId
	{
		[Saveable]
		public string Title { get; set; }

		[Saveable, DefaultValue(7)]
		public int Pages { get; set; }

		[Saveable]
		public Mood Mood { get; set; }

		[Saveable]
		public Color Colour { get; set; }

		public string Secret { get; set; }

		[Saveable, SaveAsElement]
		public string Notes { get; set; }

		[Saveable, SaveAsElement]
		public XmlElement Extra { get; set; }

		/// <summary>
		/// Written before First, and loaded after it through DependsOn.
		/// </summary>
		[Saveable, DependsOn("First")]
		public Part Second
		{
			get { return m_Second; }
			// Records whether First was already set when Second is assigned, so a loaded Document
			// shows the order in which the loader set them.
			set { m_Second = value; SecondSawFirst = First != null; }
		}

		[Saveable]
		public Part First { get; set; }

		public bool SecondSawFirst;
		private Part m_Second;
	}

	public class SaveableTests : TestBase
	{
		/// <summary>
		/// Writes saved into a new document as its root element, saves that to saved.xml under
		/// AppData and loads the file into a fresh T, which is why T needs a parameterless
		/// constructor.
		/// </summary>
		private static T RoundTrip<T>(ISaveable saved) where T : ISaveable, new()
		{
			var doc = new XmlDocument();
			doc.AppendChild(saved.GetXmlElement(doc));
			string file = Path.Combine(AppData, "saved.xml");
			doc.Save(file);
			var loaded = new T();
			XmlFileLoader.Load(file, loaded);
			return loaded;
		}

		[Fact]
		public void CollectionOfSaveableItemsRoundTripsThroughAFile()
		{
			// The second name holds XML markup characters, so escaping on save and unescaping on
			// load are both exercised.
			var items = new ItemCollection { new Item { Name = "a" }, new Item { Name = "b <&>" } };

			var loaded = RoundTrip<ItemCollection>(items);

			Assert.Equal(new[] { "a", "b <&>" }, loaded.Select(i => i.Name));
		}

		[Fact]
		public void ObjectRoundTripsItsSaveablePropertiesChildrenAndDependencies()
		{
			var extra = new XmlDocument();
			extra.LoadXml("<extra a='1'><b /></extra>");
			// Secret has no Saveable and is expected back as null. Pages is 3 rather than its
			// default of 7, so it is written. Notes contains the ]]> sequence that ends a CDATA
			// section, so its text must survive however the element is written.
			var saved = new Document { Title = "T", Pages = 3, Mood = Mood.Angry, Colour = Color.Red, Secret = "s",
				First = new Part { Size = 1 }, Second = new Part { Size = 2 }, Notes = "<a> x[0]]]>y", Extra = extra.DocumentElement };

			var loaded = RoundTrip<Document>(saved);

			Assert.Equal("T", loaded.Title);
			Assert.Equal(3, loaded.Pages);
			Assert.Equal(Mood.Angry, loaded.Mood);
			// Compared by ARGB value because Color equality also compares whether a colour is
			// named, which a loaded colour need not be.
			Assert.Equal(Color.Red.ToArgb(), loaded.Colour.ToArgb());
			Assert.Null(loaded.Secret);
			Assert.Equal(1, loaded.First.Size);
			Assert.Equal(2, loaded.Second.Size);
			Assert.True(loaded.SecondSawFirst);
			Assert.Equal("<a> x[0]]]>y", loaded.Notes);
			Assert.Equal(extra.DocumentElement.OuterXml, loaded.Extra.OuterXml);
		}

		[Fact]
		public void DefaultValuesAreLeftOutAndWhiteListAndCallbackDecideTheRest()
		{
			var doc = new XmlDocument();
			// Pages equals its DefaultValue of 7 and is left out. Secret is not Saveable, but the
			// white list adds it. The callback marks Title as handled, so the helper does not
			// write it.
			var helper = new SaveableHelper(new Document { Title = "T", Pages = 7, Secret = "s" });
			helper.WhiteList.Add("Secret");
			helper.PropertyCallback = spi => spi.Handled = spi.PropertyName == "Title";

			XmlElement el = helper.GetXmlElement(doc);

			Assert.Equal("s", el.GetAttribute("Secret"));
			Assert.False(el.HasAttribute("Title"));
			Assert.False(el.HasAttribute("Pages"));
			// The element name is the type's full name, read through XmlConvert.DecodeName in case
			// characters were encoded.
			Assert.Equal("Mzi.Tests.Document", XmlConvert.DecodeName(el.Name));
		}

		[Fact]
		public void CollectionsOfTextValuesListsAndAnonymousItemsRoundTrip()
		{
			var strings = RoundTrip<Strings>(new Strings { "x", "y z" });
			var numbers = RoundTrip<Numbers>(new Numbers { 3, -4 });
			var list = RoundTrip<Items>(new Items { new Item { Name = "l" } });
			var anonymous = new AnonymousItems { new Item { Name = "n" } };
			var anonymousLoaded = RoundTrip<AnonymousItems>(anonymous);

			Assert.Equal(new[] { "x", "y z" }, strings);
			Assert.Equal(new[] { 3, -4 }, numbers);
			Assert.Equal("l", list.Single().Name);
			Assert.Equal("n", anonymousLoaded.Single().Name);
			Assert.False(anonymous.GetXmlElement(new XmlDocument()).HasAttribute("Id"));
		}

		[Fact]
		public void CollectionWithoutDuplicatesDropsRepeatedItems()
		{
			// With AllowDuplicates off, the third Add and the indexer setting index 1 to "a" are
			// both expected to be ignored, which leaves "a", "b".
			var strings = new Strings { AllowDuplicates = false };
			strings.Add("a");
			strings.Add("b");
			strings.Add("a");
			strings[1] = "a";

			Assert.Equal(new[] { "a", "b" }, strings);
		}

		[Fact]
		public void NamedPropertiesRoundTripPlainAndElementValues()
		{
			var properties = new NamedPropertyCollection
			{
				new NamedProperty("count", typeof(int), 5),
				new NamedProperty("part", typeof(Part), new Part { Size = 9 }),
				new NamedProperty("none", typeof(string), null),
				new NamedProperty("untyped", null, 4)
			};

			var loaded = RoundTrip<NamedPropertyCollection>(properties);

			// Names are looked up without regard to case, and the property saved with no type
			// comes back as the string "4".
			Assert.Equal(5, loaded.GetValue("COUNT"));
			Assert.Equal(9, ((Part)loaded.GetValue("part")).Size);
			Assert.Null(loaded.GetValue("none"));
			Assert.Equal("4", loaded.GetValue("untyped"));
			loaded.SetValue("NONE", "set");
			Assert.Equal("set", loaded.GetValue("none"));
			// The clone must be independent: setting 6 on it leaves the loaded collection at 5.
			var clone = (NamedPropertyCollection)loaded.Clone();
			clone.SetValue("count", 6);
			Assert.Equal(5, loaded.GetValue("count"));
		}

		[Fact]
		public void DictionaryRoundTripsTextAndElementKeysAndValues()
		{
			var words = new SaveableDictionary<string, int> { { "one", 1 }, { "two", 2 } };
			var parts = new SaveableDictionary<Part, Part> { { new Part { Size = 1 }, new Part { Size = 10 } } };

			var wordsLoaded = RoundTrip<SaveableDictionary<string, int>>(words);
			var partsLoaded = RoundTrip<SaveableDictionary<Part, Part>>(parts);

			Assert.Equal(2, wordsLoaded["two"]);
			Assert.Equal(2, wordsLoaded.Count);
			var pair = partsLoaded.Single();
			Assert.Equal(1, pair.Key.Size);
			Assert.Equal(10, pair.Value.Size);
			// Removing from the clone leaves the original dictionary at two entries.
			var clone = (SaveableDictionary<string, int>)words.Clone();
			clone.Remove("one");
			Assert.Equal(2, words.Count);
		}
	}
}
