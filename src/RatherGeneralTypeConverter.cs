/*
 * Abstract base for type converters that read objects from strings and write them back as their
 * Id. Subclasses supply the string-to-object step in ConvertFrom; this class limits conversion to
 * and from string, reports standard-values support as set in the constructor, and treats only
 * IMziObject values as valid.
 */
using System;
using System.ComponentModel;
using Lanralin;

namespace Solvelin.Ace
{
	public abstract class RatherGeneralTypeConverter : TypeConverter
	{
		private bool m_StandardValuesSupported;

		public RatherGeneralTypeConverter(bool standardValuesSupported)
		{
			this.m_StandardValuesSupported = standardValuesSupported;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return m_StandardValuesSupported;
		}

		public abstract override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value);

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;

			return false;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;

			return false;
		}

		/// <summary>
		/// Null, and any failure such as a value that is neither string nor IMziObject, yield an
		/// empty string instead of an exception.
		/// </summary>
		public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType)
		{
			try
			{
				if (value == null)
				{
					return String.Empty;
				}

				if (value is string) return value;

				IMziObject mziObj = value as IMziObject;

				if (mziObj == null) throw new AceException("Unexpected value type");

				return mziObj.Id;
			}
			catch (Exception)
			{
				return String.Empty;
			}
		}

		public override bool IsValid(ITypeDescriptorContext context, object value)
		{
			IMziObject mziObj = value as IMziObject;
			return mziObj != null;
		}
	}
}
