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

	public class SaveableTests : TestBase
	{
		[Fact]
		public void CollectionOfSaveableItemsRoundTripsThroughAFile()
		{
			var items = new ItemCollection { new Item { Name = "a" }, new Item { Name = "b <&>" } };
			var doc = new XmlDocument();
			doc.AppendChild(items.GetXmlElement(doc));
			string file = Path.Combine(AppData, "items.xml");
			doc.Save(file);

			var loaded = new ItemCollection();
			XmlFileLoader.Load(file, loaded);

			Assert.Equal(new[] { "a", "b <&>" }, loaded.Select(i => i.Name));
		}
	}
}
