/*
 * A named metadata value stored as text and converted on demand through IConvertible. Passing an
 * instance to Convert.ToInt32, Convert.ToDateTime and similar methods parses Value with the
 * caller's format provider. ValueType is a serialized placeholder: it always reads as empty and
 * ignores writes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Metadata
{
	[DataContract(
		Namespace = "http://contracts.example/power/services/2012/01/Metadata",
		Name = "MetadataItemValue")]
	[KnownType(typeof(Type))]
	[Serializable]
	public class MetadataItemValue : IConvertible
	{
		#region Public Properties

		[DataMember(
			Name = "Name",
			Order = 0)]
		public String Name { get; set; }

		[DataMember(
			Name = "Value",
			Order = 0)]
		public String Value { get; set; }

		[DataMember(
			Name = "ValueType",
			Order = 0)]
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value")]
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public String ValueType
		{
			get { return string.Empty; }
			set { }
		}

		#endregion

		#region IConvertible Members

		public TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			bool returnValue;
			// Value is parsed as an integer, not as the words true or false. For example, "1" or
			// "-3" give true, "0" or a null Value gives false, and "true" throws FormatException.
			int value = Convert.ToInt32(Value, provider);
			if(value != 0)
			{
				returnValue = true;
			}
			else
			{
				returnValue = false;
			}
			return returnValue;
		}

		public char ToChar(IFormatProvider provider)
		{
			// Convert.ToChar needs text of exactly one character. Any longer or empty text throws
			// FormatException, and a null Value throws ArgumentNullException.
			return Convert.ToChar(Value, provider);
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			return Convert.ToSByte(Value, provider);
		}

		public byte ToByte(IFormatProvider provider)
		{
			return Convert.ToByte(Value, provider);
		}

		public short ToInt16(IFormatProvider provider)
		{
			return Convert.ToInt16(Value, provider);
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			return Convert.ToUInt16(Value, provider);
		}

		public int ToInt32(IFormatProvider provider)
		{
			// The numeric conversions parse the text. A null Value gives 0, non-numeric text
			// throws FormatException, and a number outside the target type's range throws
			// OverflowException.
			return Convert.ToInt32(Value, provider);
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return Convert.ToUInt32(Value, provider);
		}

		public long ToInt64(IFormatProvider provider)
		{
			return Convert.ToInt64(Value, provider);
		}

		public ulong ToUInt64(IFormatProvider provider)
		{
			return Convert.ToUInt64(Value, provider);
		}

		public float ToSingle(IFormatProvider provider)
		{
			return Convert.ToSingle(Value, provider);
		}

		public double ToDouble(IFormatProvider provider)
		{
			return Convert.ToDouble(Value, provider);
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			return Convert.ToDecimal(Value, provider);
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			// A null Value gives DateTime.MinValue rather than an exception.
			return Convert.ToDateTime(Value, provider);
		}

		public string ToString(IFormatProvider provider)
		{
			return Convert.ToString(Value, provider);
		}

		public override string ToString()
		{
			// This returns Value unchanged, so a null Value yields null.
			return Convert.ToString(Value);
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			// ChangeType converts the string itself. For example, "42" with typeof(int) gives a
			// boxed 42, while a null Value with a value-type target throws InvalidCastException.
			return Convert.ChangeType(Value, conversionType, provider);
		}

		#endregion
	}
}
