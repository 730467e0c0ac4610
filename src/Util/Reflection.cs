using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;


namespace Solvelin.Ace.Util
{
	/// <summary>
	/// Summary description for Reflection.
	/// The functions in these class will be used by the GUI to build properties pages dynamically
	/// thus providing a standard way to manage GUIs of ACE addins
	/// </summary>
	public static class Reflection
	{
		/// <summary>
		/// Base64 strings shorter than this many characters are stored inline. Longer ones are
		/// written to an image file and referenced by file name.
		/// </summary>
		private const int MaxImageStringSize = 4096;

		/// <summary>
		/// Lookups are cached per type and property name. A name that is not found is cached as
		/// null, so later misses skip reflection too.
		/// </summary>
		private static PairDictionary<Type, string /* propertyName */, PropertyInfo /* propInfo*/> m_PropertyMapping =
			new PairDictionary<Type, string, PropertyInfo>();

		#region SetProperty(string val)

		///<summary>
		/// Sets the value of the property propName to the converted string val
		///</summary>
		public static bool SetProperty(Object obj, string name, string val)
		{
			if (obj == null)
			{
				throw new AceNullParameterException("obj");
			}

			// The lookup covers non-public instance properties as well as public ones.
			PropertyInfo pi = GetProperty(obj.GetType(), name);

			if (pi == null)
			{
				return false;
			}

			if (!pi.CanWrite)
			{
				Lanralin.Logger.WriteInfo("Attribute {0} is readonly", name);

				return false;
			}

			// String properties take val exactly as given, including null or empty, with no
			// conversion.
			string typeName = pi.PropertyType.Name;
			if (typeName == "String")
			{
				pi.SetValue(obj, val, null);

				return true;
			}

			Type t = pi.PropertyType;
			TypeConverter tc = TypeDescriptor.GetConverter(t);
			// Types marked with SingletonAttribute are converted from the string before the image,
			// type and values-source checks below.
			Attribute attr = GetAttribute(typeof (SingletonAttribute), t);
			if (attr != null && tc != null && tc.CanConvertFrom(typeof (string)))
			{
				Object convertedVal = tc.ConvertFromInvariantString(val);
				pi.SetValue(obj, convertedVal, null);

				return true;
			}

			// For images, val is a location string handed to ImageLoader.
			if (typeof (Image).IsAssignableFrom(t))
			{
				Image converted = ImageLoader.Load(val);
				pi.SetValue(obj, converted, null);

				return true;
			}

			// For types, val is a full type name. If it cannot be resolved, null is assigned and
			// true is still returned.
			if (typeof (Type).IsAssignableFrom(t))
			{
				Type converted = TypeFromFullName(val);
				pi.SetValue(obj, converted, null);

				return true;
			}

			// see if the property designates a value  
			ValuesSourceAttribute valuesAttr = GetAttribute(typeof (ValuesSourceAttribute), pi) as ValuesSourceAttribute;
			// The named property must hold a list of IMziObject. The first item whose Id equals
			// val is assigned. If nothing matches, the general converter path below is tried.
			if (valuesAttr != null)
			{
				string propName = valuesAttr.PropertyName;
				PropertyInfo vspi = GetProperty(obj.GetType(), propName);
				var vspiObj = vspi.GetValue(obj, null);
				var list = vspiObj as IEnumerable;
				foreach (IMziObject mo in list)
				{
					if (mo.Id == val)
					{
						pi.SetValue(obj, mo, null);

						return true;
					}
				}
			}


			if (tc != null)
			{
				// hack for object typekeep the string untouched
				if (t == typeof (Object))
				{
					pi.SetValue(obj, val, null);

					return true;
				}

				if (tc.CanConvertFrom(typeof (string)))
				{
					try
					{
						// An empty value leaves the property unchanged and returns false, unlike
						// string properties, which accept empty text.
						if (String.IsNullOrEmpty(val))
						{
							Lanralin.Logger.WriteWarning("Reflection.SetProperty '{0}' - value is empty. Ignoring.", name);

							return false;
						}

						// The invariant culture keeps saved text independent of locale, so "1.5"
						// reads the same on every machine.
						pi.SetValue(obj, tc.ConvertFromInvariantString(val), null);
					}
					catch (Exception exc)
					{
						Lanralin.Logger.WriteException(exc);

						return false;
					}

					return true;
				}
			}

			// This is the fallback for types without a string converter: a public Parse(string).
			// Exceptions thrown by Parse propagate to the caller.
			MethodInfo parseMethod = t.GetMethod("Parse", new Type[] {typeof (string)});
			if (parseMethod == null)
			{
				Lanralin.Logger.WriteInfo("No 'Parse' method for property " + name);
				return false;
			}

			Object result = parseMethod.Invoke(t, new Object[] {val});
			pi.SetValue(obj, result, null);

			return true;
		}

		#endregion

		#region GetProperty

		///<summary>
		/// For performance this class provides a variation of the reflection API and caches
		/// properties per type
		///</summary>
		private static PropertyInfo GetProperty(Type t, String propertyName)
		{
			PropertyInfo pi = null;

			// A cache hit can also return a cached null for a missing property.
			if (m_PropertyMapping.TryGetValue(t, propertyName, out pi))
			{
				return pi;
			}

			pi = t.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m_PropertyMapping.Add(t, propertyName, pi);

			return pi;
		}

		#endregion

		#region GetPropertyValueString(object obj, string propName)

		///<summary>
		/// Gets the string rep. of the property's value
		///</summary>
		public static string GetPropertyString(Object obj, string propName)
		{
			if (obj == null)
			{
				throw new AceNullParameterException("obj");
			}

			PropertyInfo prop = GetProperty(obj.GetType(), propName);

			if (prop == null)
			{
				return null;
			}

			if (prop.CanRead == false)
			{
				return null;
			}

			Type t = prop.PropertyType;
			// Null means the value equals the declared default, so only changed settings produce
			// text.
			if (t == typeof (string))
			{
				var val = (string) prop.GetValue(obj, null);
				var defVal = GetDefaultValue(prop) as string;
				if (val == defVal)
				{
					return null;
				}

				return val;
			}
			else if (typeof (Image).IsAssignableFrom(t))
			{
				var val = prop.GetValue(obj, null) as Image;
				if (val == null)
				{
					return null;
				}

				// This is computed before the default check, and it also stores the location
				// string in the image's Tag.
				string vs = GetImageLocationString(val);

				// handle default value
				Object defVal = GetDefaultValue(prop);
				var defValStr = defVal as string;

				Image defImg = null;
				try
				{
					if (defValStr != null)
					{
						defImg = ImageLoader.Load(defValStr);
					}
				}
				catch (Exception exc)
				{
					Lanralin.Logger.WriteInfo("cannot load image from string {0}. {1}", defValStr, exc.Message);
					defImg = null;
				}

				// The value is only treated as unchanged if it Equals the image loaded from the
				// default string. If that load fails, defImg stays null and the location is
				// returned.
				if (val.Equals(defImg))
				{
					return null;
				}

				return vs;
			}


			var pv = prop.GetValue(obj, null);
			if (pv == null)
			{
				return null;
			}

			// see if the property designates a value  
			ValuesSourceAttribute valuesAttr = GetAttribute(typeof (ValuesSourceAttribute), prop) as ValuesSourceAttribute;
			// Values-source properties are written as the item's Id, which is what SetProperty
			// matches on when reading back.
			if (valuesAttr != null)
			{
				IMziObject mo = pv as IMziObject;
				if (mo != null)
				{
					return mo.Id;
				}
			}

			TypeConverter tc = TypeDescriptor.GetConverter(pv.GetType());
			if (tc == null)
			{
				return null;
			}

			Object defObj = GetDefaultValue(prop);

			// This covers a typed default, for example DefaultValue(5) on an int property holding
			// 5.
			if (defObj != null && defObj.Equals(pv))
			{
				return null;
			}

			// Handle default value in string form
			// This means first to convert the 'pv' to 's', and then 's' to object 'defObj' (2ce)
			//... then we compare two objects and if equal, regard it as unchanged and return null
			// this is why we are doing the first 'if' like this
			if (defObj is string && pv != null)
			{
				TypeConverter defTc = TypeDescriptor.GetConverter(pv);
				if (defTc != null)
				{
					if (defTc.CanConvertTo(typeof (string)) && ((string) defObj) == defTc.ConvertToInvariantString(pv))
					{
						return null;
					}
				}
			}
			string ret;
			try
			{
				// A conversion failure is logged and yields null, the same result as an unchanged
				// value.
				ret = tc.ConvertToInvariantString(pv);
			}
			catch (Exception e)
			{
				Lanralin.Logger.WriteException(e, "While trying to convert a value");
				ret = null;
			}
			return ret;
		}

		#endregion

		#region GetDefaultValue(PropertyInfo pi)

		///<summary>
		/// Gets the default value of pi
		///</summary>
		///<param name="pi">The property we test</param>
		///<returns>An object typed as the property type with the default value</returns>
		public static Object GetDefaultValue(PropertyInfo pi)
		{
			// Null is returned both when there is no DefaultValueAttribute and when the declared
			// default is null.
			var x = GetAttribute(typeof (DefaultValueAttribute), pi);
			var attr = x as DefaultValueAttribute;
			if (attr == null)
			{
				return null;
			}

			return attr.Value;
		}

		#endregion

		#region GetDisplayName(PropertyInfo pi)

		///<summary>
		/// Get the display name attribute for a property
		///</summary>
		public static string GetDisplayName(PropertyInfo pi)
		{
			if (pi == null)
			{
				return null;
			}

			var x = GetAttribute(typeof (DisplayNameAttribute), pi);
			var attr = x as DisplayNameAttribute;
			if (attr == null)
			{
				return null;
			}

			return attr.DisplayName;
		}

		#endregion

		#region GetDisplayName(Type t)

		///<summary>
		///Gets the display name of Class t
		///</summary>
		///<param name="t">The type of which we get the description</param>
		public static string GetDisplayName(Type t)
		{
			if (t == null)
			{
				return null;
			}

			Attribute a = GetAttribute(typeof (DisplayNameAttribute), t);
			var attr = a as DisplayNameAttribute;
			if (attr == null)
			{
				// use TypeName as default
				return t.FullName;
			}

			return attr.DisplayName;
		}

		#endregion

		#region GetDescription(Type t)

		///<summary>
		/// Gets the description of the class t
		///</summary>
		///<param name="t">The type of which we get the description</param>
		public static string GetDescription(Type t)
		{
			if (t == null)
			{
				return null;
			}

			// A globalized description takes precedence over a plain DescriptionAttribute.
			Attribute a = GetAttribute(typeof (GlobalizedDescriptionAttribute), t);
			var attr = a as GlobalizedDescriptionAttribute;
			if (attr == null)
			{
				Attribute x = GetAttribute(typeof (DescriptionAttribute), t);
				var attr2 = x as DescriptionAttribute;
				if (attr2 == null)
				{
					return null;
				}

				return attr2.Description;
			}

			return attr.Description;
		}

		#endregion

		#region GetImageLocationString(Image img)

		/// <summary>
		/// Gets the image location string.
		/// </summary>
		/// <param name="img">The image.</param>
		public static string GetImageLocationString(Image img)
		{
			if (img == null)
			{
				return String.Empty;
			}

			// The Tag holds the location string computed earlier, so the image is not encoded
			// again. Only a string Tag is reused.
			var cachedLocationString = img.Tag as string;
			if (cachedLocationString != null)
			{
				return cachedLocationString;
			}

			var imageLocationString = ImageLoader.ConvertToBase64(img);

			// maximum 4K of string...
			if (imageLocationString.Length < MaxImageStringSize)
			{
				img.Tag = imageLocationString;
				return imageLocationString;
			}

			// create an image file

			string ext = ImageLoader.GetImageFormatExtension(img);
			// File names are the image class name plus a counter, for example Bitmap1.png, then
			// Bitmap2.png.
			string tgtFileName = img.GetType().Name;

			string trialFileName;
			// avoid overwriting an existing file
			for (int i = 1; true; i++)
			{
				trialFileName = String.Format("{0}{1}.{2}", tgtFileName, i, ext);
				// The counter starts at 1 and the first name for which no file exists in the Image
				// folder, where the image is written, is used.
				if (Lanralin.AceFile.Instance.GetFile(null, "Image", trialFileName) == null)
				{
					break;
				}
			}

			if (Lanralin.AceFile.Instance.TryWriteUserImage(null, img, "Image", trialFileName) == false)
			{
				return null;
			}

			var fi = Lanralin.AceFile.Instance.GetFile(null, "Image", trialFileName);
			Trace.Assert(String.IsNullOrEmpty(fi) == false);

			FileInfo f = new FileInfo(fi);
			// Only the bare file name is cached and returned, not the full path.
			img.Tag = f.Name;

			return f.Name;
		}

		#endregion

		#region GetAttribute(Type attributeType, PropertyInfo pi)

		/// <summary>
		/// Gets an attribute that is attached to a property.
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="pi">The pi.</param>
		public static Attribute GetAttribute(Type attributeType, PropertyInfo pi)
		{
			if (pi == null)
			{
				throw new AceNullParameterException("pi");
			}

			// Inherited attributes are not considered, and when several exist only the first is
			// returned.
			Object[] arr = pi.GetCustomAttributes(attributeType, false);
			if (arr.Length == 0)
			{
				return null;
			}

			return arr[0] as Attribute;
		}

		#endregion

		#region GetAttribute(Type attributeType, Type t)

		///<summary>
		/// Gets the attribute of a type.
		///</summary>
		///<param name="attributeType">Type of the attribute.</param>
		///<param name="t">The t.</param>
		public static Attribute GetAttribute(Type attributeType, Type t)
		{
			if (t == null)
			{
				throw new AceNullParameterException("t");
			}

			Object[] arr = t.GetCustomAttributes(attributeType, false);
			if (arr.Length == 0)
			{
				return null;
			}

			return arr[0] as Attribute;
		}

		#endregion

		#region GetAttribute(Type attributeType, FieldInfo fi)

		/// <summary>
		/// Gets an attribute that is attached to a field.
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="fi">The fi.</param>
		public static Attribute GetAttribute(Type attributeType, FieldInfo fi)
		{
			if (fi == null)
			{
				throw new AceNullParameterException("fi");
			}

			Object[] arr = fi.GetCustomAttributes(attributeType, false);
			if (arr.Length == 0)
			{
				return null;
			}

			return arr[0] as Attribute;
		}

		#endregion

		#region GetAttribute(Type attributeType, MethodInfo mi)

		/// <summary>
		/// Gets an attribute that is attached to a method.
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="mi">The mi.</param>
		public static Attribute GetAttribute(Type attributeType, MethodInfo mi)
		{
			if (mi == null)
			{
				throw new AceNullParameterException("mi");
			}

			Object[] arr = mi.GetCustomAttributes(attributeType, false);
			if (arr.Length == 0)
			{
				return null;
			}

			return arr[0] as Attribute;
		}

		#endregion

		#region GetAttribute(Type attributeType, Assembly asm)

		/// <summary>
		/// Gets an attribute that is attached to an assembly.
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="asm">The asm.</param>
		public static Attribute GetAttribute(Type attributeType, Assembly asm)
		{
			if (asm == null)
			{
				throw new AceNullParameterException("asm");
			}

			Object[] arr = asm.GetCustomAttributes(attributeType, false);
			if (arr.Length == 0)
			{
				return null;
			}

			return arr[0] as Attribute;
		}

		#endregion

		#region GetProperties(Type t, BindingFlags bindingFlags, int depth)

		///<summary>
		/// Gets a list of all the properties of an object
		///</summary>
		public static List<PropertyInfo> GetProperties(Type t, BindingFlags bindingFlags, int depth)
		{
			var retList = new List<PropertyInfo>();

			PropertyInfo[] arr;
			// A negative depth returns all properties, including inherited ones, in one call.
			// Depth 0 returns declared properties only. Depth n adds n base levels, listed derived
			// type first. For example, depth 1 gives t plus its direct base.
			if (depth < 0)
			{
				arr = t.GetProperties(bindingFlags);

				foreach (PropertyInfo p in arr)
				{
					retList.Add(p);
				}

				return retList;
			}

			arr = t.GetProperties(bindingFlags | BindingFlags.DeclaredOnly);
			foreach (PropertyInfo p in arr)
			{
				retList.Add(p);
			}

			// we are done ...
			if (depth == 0 || t.BaseType == null)
			{
				return retList;
			}

			var bt = GetProperties(t.BaseType, bindingFlags, depth - 1);
			retList.AddRange(bt);

			return retList;
		}

		#endregion

		#region CopyValue(obj source, string sourcePropertyName, obj destination, string destinationPropertyName)

		/// <summary>
		/// Copies a value from one object's property to another's.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="sourcePropertyName">Name of the source property.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="destinationPropertyName">Name of the destination property.</param>
		public static bool CopyValue(Object source, string sourcePropertyName, Object destination, string destinationPropertyName)
		{
			if (source == null || destination == null)
			{
				return false;
			}

			// When the destination is a Control, it is repainted after the copy so the new value
			// shows.
			var c = destination as Control;

			PropertyInfo sourcePI = GetProperty(source.GetType(), sourcePropertyName);
			if (sourcePI == null)
			{
				Lanralin.Logger.WriteInfo("Cannot find a property {0} for type {1}", sourcePropertyName, source.GetType().FullName);

				return false;
			}

			PropertyInfo destinationPI = GetProperty(destination.GetType(), destinationPropertyName);
			if (destinationPI == null)
			{
				Lanralin.Logger.WriteInfo("Cannot find a property {0} for type {1}", destinationPropertyName,
				                     destination.GetType().FullName);

				return false;
			}

			try
			{
				Object val = sourcePI.GetValue(source, null);
				destinationPI.SetValue(destination, val, null);
				if (c != null)
				{
					c.Refresh();
				}
			}
			catch (Exception)
			{
				Lanralin.Logger.WriteInfo("Cannot copy value {0} to value {1}", sourcePropertyName, destinationPropertyName);

				return false;
			}

			return true;
		}

		///<summary>
		/// Copies a value from one object to another given the value has the same name in both objects's
		///</summary>
		public static bool CopyValue(Object source, string propertyName, Object destination)
		{
			return CopyValue(source, propertyName, destination, propertyName);
		}

		#endregion

		#region GetEnumValueAttribute(Type attributeType, object value)

		/// <summary>
		/// Gets an attribute attached to an enum value instance.
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="value">The value.</param>
		public static Attribute[] GetEnumValueAttributes(Type attributeType, Object value)
		{
			if (value == null)
			{
				throw new AceNullParameterException("value");
			}

			if (typeof (Attribute).IsAssignableFrom(attributeType) == false)
			{
				throw new Lanralin.AceException("{0} is not an Attribute type", attributeType.FullName);
			}

			Type t = value.GetType();
			if (t.IsEnum == false)
			{
				throw new Lanralin.AceException("{0} is not an Enum type", t.FullName);
			}

			// The value must equal a named enum member. A combined flags value has no name of its
			// own.
			FieldInfo fi = t.GetField(Enum.GetName(t, value));

			var arr = fi.GetCustomAttributes(attributeType, false);
			if (arr == null || arr.Length == 0)
			{
				return null;
			}

			return arr as Attribute[];
		}

		/// <summary>
		/// Gets an attribute attached to an enum value instance.
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="value">The value.</param>
		public static Attribute GetEnumValueAttribute(Type attributeType, Object value)
		{
			var attrArr = GetEnumValueAttributes(attributeType, value);
			if (attrArr == null || attrArr.Length < 1)
			{
				return null;
			}

			return attrArr[0];
		}

		#endregion

		#region GetEnumValueImageLocationString(object value)

		///<summary>
		/// Gets the image location string of the AceObjectImageAttribute attached to an enum value
		///</summary>
		///<param name="value">An Enum field value</param>
		///<returns>the image location string or an empty string</returns>
		public static string GetEnumValueImageLocationString(Object value)
		{
			AceObjectImageAttribute attr = GetEnumValueAttribute(typeof (AceObjectImageAttribute), value) as AceObjectImageAttribute;
			if (attr == null)
			{
				return String.Empty;
			}

			return attr.LocationString;
		}

		#endregion

		#region GetEnumValueImage(object value)

		///<summary>
		/// As above but returns an image
		///</summary>
		public static Image GetEnumValueImage(Object value)
		{
			return ImageLoader.Load(GetEnumValueImageLocationString(value));
		}

		#endregion

		#region TypeFromFullName(string fullTypeName)

		///<summary>
		/// Gets a type by its full name, searching all the loaded assemblies, using reflection
		/// CACHES the type names
		///</summary>
		public static Type TypeFromFullName(String fullTypeName)
		{
			if (String.IsNullOrEmpty(fullTypeName))
			{
				return null;
			}

			try
			{
				// Type.GetType resolves names that are not assembly-qualified only in the calling
				// assembly and mscorlib, so other loaded assemblies are scanned below.
				Type x = Type.GetType(fullTypeName);
				if (x != null)
				{
					return x;
				}
			}
			catch (ArgumentException argexc)
			{
				Lanralin.Logger.WriteInfo("Failed to get type from full name ({1}). {0}", argexc.Message, fullTypeName);

				return null;
			}

			// this is very slow so we cache the types
			// with a lock since it may be called from different threads (web)
			using (TimedLock.Lock(m_SyncObj))
			{
				// see if we have this one in the cache
				Type t;
				// Only types that were found are cached. A name that is not found is scanned for
				// again on every call.
				if (m_TypeNamesDictionary.TryGetValue(fullTypeName, out t))
				{
					return t;
				}

				Assembly[] arr = AppDomain.CurrentDomain.GetAssemblies();

				foreach (Assembly asm in arr)
				{
					t = asm.GetType(fullTypeName);
					if (t != null)
					{
						if (m_TypeNamesDictionary.ContainsKey(fullTypeName))
						{
							Lanralin.Logger.WriteError("Very strange. Type {0} appears both in {1} and in {2}", fullTypeName, asm, t.Assembly);
						}
						else
						{
							m_TypeNamesDictionary.Add(fullTypeName, t);
						}

						return t;
					}
				}
			}

			return null;
		}

		#endregion

		#region GetDefaultValue(Type t)

		///<summary>
		/// Gets the default value type given a type
		///</summary>
		public static Object GetDefaultValue(Type t)
		{
			if (t == null)
			{
				throw new AceNullParameterException("t");
			}

			// Reference types default to null. Value types get a zeroed instance, for example 0
			// for int or false for bool.
			if (t.IsValueType == false)
			{
				return null;
			}
			return Activator.CreateInstance(t);
		}

		#endregion

		#region GetEnumValueDescription(object value)

		/// <summary>
		/// Gets the description attribute for a Enum value, It first tries to find a globalized description attribute
		/// and in its absence a regular one .
		///</summary>
		///<param name="value">The object of type enum that we are describing</param>
		///<returns>A string containing the description or if not found (and the object is really an Enum) returns the value name</returns>
		public static string GetEnumValueDescription(Object value)
		{
			Type t = value.GetType();
			FieldInfo fi = t.GetField(Enum.GetName(t, value));

			object[] arr = fi.GetCustomAttributes(typeof (GlobalizedDescriptionAttribute), false);

			// The cast below requires GlobalizedDescriptionAttribute to be a DescriptionAttribute.
			// If neither attribute is present, the field name is returned.
			if (arr.GetLength(0) == 0)
			{
				arr = fi.GetCustomAttributes(typeof (DescriptionAttribute), false);

				if (arr.GetLength(0) == 0)
				{
					return fi.Name;
				}
			}

			var attr = (DescriptionAttribute) arr[0];

			return attr.Description;
		}

		#endregion

		#region GetEnumValueDisplayName(object value)

		/// <summary>
		/// Gets the display name attribute for an Enum value instance
		///</summary>
		public static string GetEnumValueDisplayName(Object value)
		{
			Type t = value.GetType();
			FieldInfo fi = t.GetField(Enum.GetName(t, value));

			// If the value has no EnumDisplayNameAttribute, the member name is returned.
			var arr = fi.GetCustomAttributes(typeof (EnumDisplayNameAttribute), false);
			if (arr == null || arr.Length == 0)
			{
				return fi.Name;
			}

			var attr = (EnumDisplayNameAttribute) arr[0];

			return attr.EnumDisplayName;
		}

		#endregion

		#region Private members

		// here we cache the type of stuff
		private static Dictionary<string, Type> m_TypeNamesDictionary = new Dictionary<string, Type>();

		private static object m_SyncObj = new object();

		#endregion
	}
}
