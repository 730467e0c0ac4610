/*
 * Defines sample types and tests how AceObjectsCreator creates registered objects and dialogs by
 * type name, including when several threads first use it at once. It also tests how Reflection
 * writes properties from text and reads them back as text, how attribute readers handle types,
 * properties and enum values, the Locale fallback, and the rule attributes. The concurrency test
 * empties AceObjectsCreator's private constructor cache through reflection so that each round
 * starts from scratch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using PelriRel.Ace.UI;
using Solvelin.Ace;
using Solvelin.Ace.Util;
using Xunit;

namespace Mzi.Tests
{
	/// <summary>
	/// A string collection whose Id can be given at construction.
	/// </summary>
	public class Named : AceCollection<string>
	{
		public Named()
		{
		}

		public Named(string id)
		{
			Id = id;
		}
	}

	/// <summary>
	/// The constructor is private, so Circle and Square are the only instances, and ShapeConverter
	/// returns one of them.
	/// </summary>
	[Singleton, TypeConverter(typeof(ShapeConverter))]
	public class Shape : Named
	{
		public static readonly Shape Circle = new Shape("circle");
		public static readonly Shape Square = new Shape("square");

		private Shape(string id) : base(id)
		{
		}
	}

	public class ShapeConverter : RatherGeneralTypeConverter
	{
		public ShapeConverter() : base(false)
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// The value is cast to string, and every text other than "circle" gives Square.
			return (string)value == "circle" ? Shape.Circle : Shape.Square;
		}
	}

	public enum Weight
	{
		/// <summary>
		/// Heavy has no attributes, so the tests expect its own name as both its display name and
		/// its description.
		/// </summary>
		[EnumDisplayName("Light one"), AceObjectImage("light.png")]
		Light,
		Heavy
	}

	/// <summary>
	/// The image argument is null, yet the test expects a 16-wide image from the attribute.
	/// </summary>
	[MziControl("Grid", "A grid", null)]
	public class GridView
	{
		public Shape Shape { get; set; }

		/// <summary>
		/// A new list is built on each read. Setting Chosen to "b" is expected to pick the entry
		/// whose Id is "b", through ValuesSource.
		/// </summary>
		public List<Named> Choices
		{
			get { return new List<Named> { new Named("a"), new Named("b") }; }
		}

		[ValuesSource("Choices")]
		public Named Chosen { get; set; }

		public Type Kind { get; set; }

		/// <summary>
		/// When Rows equals this default, GetPropertyString is expected to return null.
		/// </summary>
		[DefaultValue(3)]
		public int Rows { get; set; }

		[GlobalizedDisplayName("Column count"), GlobalizedCategory("Layout"), GlobalizedDescription("How many")]
		public int Columns { get; set; }

		/// <summary>
		/// Having no setter, this property is expected to make SetProperty return false.
		/// </summary>
		public string ReadOnly
		{
			get { return "r"; }
		}
	}

	public class GridDialog : MziDialog
	{
	}

	public class ReflectionTests : TestBase
	{
		/// <summary>
		/// As a nested type its FullName contains '+', which XmlConvert.EncodeName escapes, so
		/// Create must accept the encoded name.
		/// </summary>
		public class Nested : MziObjectNoId
		{
		}

		[Fact]
		public void RegisteredObjectsAndDialogsAreCreatedByTypeName()
		{
			string nested = XmlConvert.EncodeName(typeof(Nested).FullName);

			Assert.IsType<Item>(AceObjectsCreator.Create("Mzi.Tests.Item"));
			Assert.IsType<Nested>(AceObjectsCreator.Create(nested));
			Assert.NotEqual(typeof(Nested).FullName, nested);
			Assert.Equal(typeof(NamedProperty), AceObjectsCreator.GetType("Solvelin.Ace.NamedProperty"));
			Assert.IsType<GridDialog>(AceObjectsCreator.CreateDialog("Mzi.Tests.GridDialog"));
			Assert.Null(AceObjectsCreator.Create("Mzi.Tests.Nothing"));
			// GridView can be found by Reflection.TypeFromFullName, but AceObjectsCreator is
			// expected not to know it.
			Assert.Null(AceObjectsCreator.GetType("Mzi.Tests.GridView"));
		}

		[Fact]
		public void ThreadsThatCreateFirstTogetherAllGetTheirObjects()
		{
			// The private cache is cleared at the start of each of the 100 rounds so that four
			// threads race to fill it, which raises the chance of hitting an overlap.
			FieldInfo cache = typeof(AceObjectsCreator).GetField("m_ConstructorMap", BindingFlags.NonPublic | BindingFlags.Static);
			for (int round = 0; round < 100; round++)
			{
				cache.SetValue(null, null);
				IMziObject[] created = OnFourThreadsAtOnce(() => AceObjectsCreator.Create("Mzi.Tests.Item"));

				Assert.All(created, item => Assert.IsType<Item>(item));
			}
		}

		[Fact]
		public void PropertiesAreWrittenAndReadAsText()
		{
			var grid = new GridView { Rows = 3 };

			// Each text goes through a different route: ShapeConverter for Shape, the Choices list
			// for Chosen, a type's full name for Kind and number parsing for Columns.
			Assert.True(Reflection.SetProperty(grid, "Shape", "circle"));
			Assert.True(Reflection.SetProperty(grid, "Chosen", "b"));
			Assert.True(Reflection.SetProperty(grid, "Kind", "Mzi.Tests.Item"));
			Assert.True(Reflection.SetProperty(grid, "Columns", "12"));

			Assert.Same(Shape.Circle, grid.Shape);
			Assert.Equal("b", grid.Chosen.Id);
			Assert.Equal(typeof(Item), grid.Kind);
			Assert.Equal(12, grid.Columns);
			Assert.Equal("circle", Reflection.GetPropertyString(grid, "Shape"));
			Assert.Equal("b", Reflection.GetPropertyString(grid, "Chosen"));
			Assert.Equal("Mzi.Tests.Item", Reflection.GetPropertyString(grid, "Kind"));
			Assert.Equal("12", Reflection.GetPropertyString(grid, "Columns"));
			Assert.Null(Reflection.GetPropertyString(grid, "Rows"));
			Assert.Null(Reflection.GetPropertyString(grid, "Missing"));
		}

		[Fact]
		public void BadValuesAreRefused()
		{
			var grid = new GridView { Columns = 2 };

			// Refused values are expected to return false and leave Columns at 2. A null target
			// throws instead.
			Assert.False(Reflection.SetProperty(grid, "Columns", "two"));
			Assert.False(Reflection.SetProperty(grid, "Columns", ""));
			Assert.False(Reflection.SetProperty(grid, "ReadOnly", "x"));
			Assert.False(Reflection.SetProperty(grid, "Missing", "x"));
			Assert.Equal(2, grid.Columns);
			Assert.Throws<AceNullParameterException>(() => Reflection.SetProperty(null, "Columns", "1"));
		}

		[Fact]
		public void TypesPropertiesAndValuesAreFoundAndCopied()
		{
			var from = new GridView { Columns = 4 };
			var to = new GridView();

			Assert.True(Reflection.CopyValue(from, "Columns", to));
			Assert.False(Reflection.CopyValue(from, "Missing", to));
			Assert.Equal(4, to.Columns);
			Assert.Equal(typeof(GridView), Reflection.TypeFromFullName("Mzi.Tests.GridView"));
			Assert.Null(Reflection.TypeFromFullName("Mzi.Tests.Nothing"));
			// At depth 0 only Named's own properties count, and it declares none. At depth 1 the
			// base collection's properties, such as AllowDuplicates, are included.
			var declared = Reflection.GetProperties(typeof(Named), BindingFlags.Public | BindingFlags.Instance, 0);
			var withBase = Reflection.GetProperties(typeof(Named), BindingFlags.Public | BindingFlags.Instance, 1);
			Assert.Empty(declared);
			Assert.Contains(withBase, p => p.Name == "AllowDuplicates");
			Assert.Equal(0, Reflection.GetDefaultValue(typeof(int)));
		}

		[Fact]
		public void AttributesAreReadFromTypesPropertiesAndEnumValues()
		{
			PropertyInfo columns = typeof(GridView).GetProperty("Columns");
			var control = (MziControlAttribute)Reflection.GetAttribute(typeof(MziControlAttribute), typeof(GridView));

			Assert.Equal("Column count", Reflection.GetDisplayName(columns));
			// The casts expect the Globalized attributes to be read as CategoryAttribute and
			// DescriptionAttribute.
			Assert.Equal("Layout", ((CategoryAttribute)Reflection.GetAttribute(typeof(GlobalizedCategoryAttribute), columns)).Category);
			Assert.Equal("How many", ((DescriptionAttribute)Reflection.GetAttribute(typeof(GlobalizedDescriptionAttribute), columns)).Description);
			Assert.Equal("Light one", Reflection.GetEnumValueDisplayName(Weight.Light));
			Assert.Equal("Heavy", Reflection.GetEnumValueDisplayName(Weight.Heavy));
			Assert.Equal("light.png", Reflection.GetEnumValueImageLocationString(Weight.Light));
			Assert.Equal("Heavy", Reflection.GetEnumValueDescription(Weight.Heavy));
			// GetEnumValueAttributes is expected to throw AceException when given an attribute
			// type that is not an enum.
			Assert.Throws<Lanralin.AceException>(() => Reflection.GetEnumValueAttributes(typeof(MziControlAttribute), 1));
			Assert.Equal("Grid", control.Name);
			Assert.Equal("A grid", control.Description);
			Assert.Equal(16, control.Image.Width);
			// Given only a name, the control attribute is expected to use that name as its
			// description.
			Assert.Equal("Tree", new MziControlAttribute("Tree").Description);
		}

		[Fact]
		public void LocaleWithoutABundleGivesTheKey()
		{
			Assert.Equal("Properties", Locale.GetString("Properties"));
		}

		[Fact]
		public void RuleAttributesDescribeTypes()
		{
			Assert.Equal(1, DiscoveryLevelAttribute.GetLevel(typeof(Strings)));
			// A type without the attribute is expected at level 0.
			Assert.Equal(0, DiscoveryLevelAttribute.GetLevel(typeof(GridView)));
			Assert.True(HideIfEmptyAttribute.ShouldHide(typeof(ViewOfGrid).GetProperty("Note")));
			Assert.True(AceViewAttribute.IsView(typeof(ViewOfGrid)));
			var grid = new GridView();
			Assert.Same(grid, AceViewAttribute.GetBaseObject(new ViewOfGrid { Grid = grid }));
			Assert.Equal(ObjectBrowserUsage.Hidden, ObjectBrowserUsageAttribute.GetUsage(typeof(ViewOfGrid)));
			Assert.Equal(ObjectBrowserUsage.Standard, ObjectBrowserUsageAttribute.GetUsage(typeof(GridView)));
		}
	}

	/// <summary>
	/// GetBaseObject is expected to give the GridView held in Grid, the name passed to AceView. A
	/// type without ObjectBrowserUsage is expected to count as Standard.
	/// </summary>
	[AceView("Grid"), ObjectBrowserUsage(ObjectBrowserUsage.Hidden)]
	public class ViewOfGrid
	{
		public GridView Grid { get; set; }

		[HideIfEmpty]
		public string Note { get; set; }
	}
}
