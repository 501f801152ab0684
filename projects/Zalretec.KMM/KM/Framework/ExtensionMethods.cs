namespace Zalretec.KM.Framework
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// String-to-number conversions and the expansion of command strings with "#" escapes into
	/// bytes.
	/// </summary>
	public static class ExtensionMethods
	{
		/// <summary>
		/// Converts the hex / dec string to sbyte.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for SByte.</exception>
		public static SByte ToSByte(this string str)
		{
			// The "0x" prefix is case-sensitive. Hex digits are read as the type's two's
			// complement, so "0x80" gives -128. Without the prefix, the current culture's decimal
			// format applies.
			if (str.StartsWith("0x"))
			{
				return SByte.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return SByte.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to SByte
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the SByte value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToSByte(this string str, out SByte val)
		{
			// Any exception, null input included, gives false and sets val to 0.
			try
			{
				val = ToSByte(str);

				return true;
			}
			catch (Exception)
			{
				val = 0;

				return false;
			}
		}


		/// <summary>
		/// Converts the hex / dec string to byte.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for UInt8.</exception>
		public static byte ToByte(this string str)
		{
			if (str.StartsWith("0x"))
			{
				return Byte.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return Byte.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to Byte
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the Byte value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToByte(this string str, out Byte val)
		{
			try
			{
				val = ToByte(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}


		/// <summary>
		/// Converts the hex / dec string to short.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for Int16.</exception>
		public static short ToShort(this string str)
		{
			// Hex is read as two's complement, so "0xFFFF" gives -1.
			if (str.StartsWith("0x"))
			{
				return short.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return short.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to Int16
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the Int16 value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToShort(this string str, out Int16 val)
		{
			try
			{
				val = ToShort(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}



		/// <summary>
		/// Converts the hex / dec string to ushort.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for UInt16.</exception>
		public static ushort ToUShort(this string str)
		{
			if (str.StartsWith("0x"))
			{
				return ushort.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return ushort.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to UInt16
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the UInt16 value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToUShort(this string str, out UInt16 val)
		{
			try
			{
				val = ToUShort(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}



		/// <summary>
		/// Converts the hex / dec string to int.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for Int32.</exception>
		public static int ToInt(this string str)
		{
			if (str.StartsWith("0x"))
			{
				return int.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return int.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to Int32
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the Int32 value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToInt(this string str, out Int32 val)
		{
			try
			{
				val = ToInt(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}


		/// <summary>
		/// Converts the hex / dec string to uint.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for UInt32.</exception>
		public static uint ToUInt(this string str)
		{
			if (str.StartsWith("0x"))
			{
				return uint.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return uint.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to UInt32.
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the UInt32 value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToUInt(this string str, out UInt32 val)
		{
			try
			{
				val = ToUInt(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}


		/// <summary>
		/// Converts the hex / dec string to long.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for Int64.</exception>
		public static long ToLong(this string str)
		{
			if (str.StartsWith("0x"))
			{
				return long.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return long.Parse(str);
			}
		}

		/// <summary>
		/// Tries the convert the hex / dec string to Int64
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the Int64 value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToLong(this string str, out Int64 val)
		{
			try
			{
				val = ToLong(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}


		/// <summary>
		///  Converts the hex / dec string to Uint64.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The converted value.</returns>
		/// <exception cref="System.FormatException">The string has no valid format.</exception>
		/// <exception cref="System.ArgumentNullException">A null reference was given.</exception>
		/// <exception cref="System.OverflowException">The string value is too high or too low for UInt64.</exception>
		public static ulong ToULong(this string str)
		{
			if (str.StartsWith("0x"))
			{
				return ulong.Parse(str.Substring(2), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				return ulong.Parse(str);
			}
		}

		/// <summary>
		///  Tries the convert the hex / dec string to UInt64
		/// </summary>
		/// <param name="str">The string to Convert.</param>
		/// <param name="val">Returns the UInt64 value.</param>
		/// <returns>True if conversion was successful. False otherwise.</returns>
		public static bool TryToULong(this string str, out UInt64 val)
		{
			try
			{
				val = ToULong(str);
				return true;
			}
			catch (Exception)
			{
				val = 0;
				return false;
			}
		}


		// returns the internal enum description
		/// <summary>
		/// Gets the enum description.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="enumValue">The enum value.</param>
		/// <returns>The description.</returns>
		public static string GetDescription<T>(this T enumValue) where T : struct, IConvertible
		{
			// Returns null for non-enum types. Without a Description attribute, or for a value
			// with no single member such as combined flags, the ToString text is returned.
			if (!typeof(T).IsEnum)
				return null;

			string description = enumValue.ToString();
			FieldInfo fieldInfo = enumValue.GetType().GetField(description);

			if (fieldInfo != null)
			{
				object[] attrs = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);

				if (attrs != null && attrs.Length > 0)
					description = ((DescriptionAttribute)attrs[0]).Description;
			}

			return description;
		}


		/// <summary>
		/// Reads a tag "#XLn[value]" or "#XBn[value]" at indexer into n bytes, least significant
		/// first for L and most significant first for B. "#XB2[0x1234]" gives 12 34, and
		/// "#XL2[0x1234]" gives 34 12. Moves indexer past the closing ']'.
		/// </summary>
		internal static byte[] ConvertHashValueTag(string protocol, ref int indexer)
		{
			string str = protocol.Substring(indexer);

			if (!(((str.StartsWith("#XL") || str.StartsWith("#XB")) && str.Contains('[')) && str.Contains(']')))
			{
				throw new FormatException("Invalid command!");
			}

			// The single character after "#XL" or "#XB" is the byte count.
			if (!int.TryParse(str.Substring(3, 1), out int byteSize) || byteSize < 1 || 4 < byteSize)
			{
				throw new FormatException("Missing or invalid byte size!");
			}

			str = str.Split(']').First();
			// str now excludes ']', so the +1 skips it. "#XL2[10]" advances indexer by 8.
			indexer += str.Length + 1;

			bool isBigEndian = str[2] == 'B';
			str = str.Split('[').Last();

			long value;
			// Decimal is tried before bare hex, so "10" means ten while "1A" is read as hex.
			if (str.Contains("0x"))
			{
				str = str.Substring(2);
				value = long.Parse(str, System.Globalization.NumberStyles.HexNumber);

			}
			else if (long.TryParse(str, out long tmp1))
			{
				value = tmp1;

			}
			else if (long.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long tmp2))
			{
				value = tmp2;

			}
			else
			{
				throw new FormatException("Invalid numeric value!");
			}

			switch (byteSize)
			{
				case 1:
					// Both signed and unsigned ranges are accepted. One byte holds -128 to 255,
					// and both ends are stored as their low byte.
					if (value < sbyte.MinValue || byte.MaxValue < value)
					{
						throw new ArgumentOutOfRangeException($"Value for tag '#XL{byteSize}' is {value}");
					}

					break;

				case 2:
					if (value < short.MinValue || ushort.MaxValue < value)
					{
						throw new ArgumentOutOfRangeException($"Value for tag '#XL{byteSize}' is {value}");
					}

					break;

				case 4:
					if (value < int.MinValue || uint.MaxValue < value)
					{
						throw new ArgumentOutOfRangeException($"Value for tag '#XL{byteSize}' is {value}");
					}

					break;
			}

			// With little-endian BitConverter output, reversing puts the most significant byte
			// first, and skipping 8 - n keeps the low n bytes. -1 with n = 2 gives FF FF.
			byte[] array = BitConverter.GetBytes(value);
			array = array.Reverse().Skip(8 - byteSize).ToArray();

			if (isBigEndian)
			{
				return array;
			}
			else
			{
				return array.Reverse().ToArray();
			}
		}

		/// <summary>
		/// Reads "#XSn[text]" into n bytes of text, cut off or padded with spaces, so "#XS4[ab]"
		/// gives 'a', 'b', ' ', ' '. Each character keeps only its low byte. The text ends at the
		/// first ']'.
		/// </summary>
		internal static byte[] ConvertHashStringTag(string protocol, ref int indexer)
		{
			string str = protocol.Substring(indexer);

			if (!(str.StartsWith("#XS") && str.Contains('[') && str.Contains(']')))
			{
				throw new FormatException("Invalid command");
			}

			str = str.Split(']').First();
			indexer += str.Length + 1;

			string auxParam1 = str.Split('[').First().Substring(3);
			string auxParam2 = str.Split('[').Last();

			// Without a readable count, the text length is used. A count of zero or below gives no
			// bytes.
			if (!int.TryParse(auxParam1, out int length))
			{
				length = auxParam2.Length;
			}

			List<byte> paramList = new List<byte>();

			for (int i = 0; i < length; i++)
			{
				if (auxParam2.Length > i)
				{
					paramList.Add((byte)auxParam2[i]);
				}
				else
				{
					paramList.Add((byte)' ');
				}
			}

			return paramList.ToArray();
		}

		/// <summary>
		/// Reads "#XEn[value]" like a value tag, but only non-negative values are allowed and the
		/// bytes are always least significant first. "#XE2[0x0102]" gives 02 01.
		/// </summary>
		internal static byte[] ConvertHashEnumTag(string protocol, ref int indexer)
		{
			string str = protocol.Substring(indexer);

			if (!(str.StartsWith("#XE") && str.Contains('[') && str.Contains(']')))
			{
				throw new FormatException("Invalid command!");
			}

			if (!int.TryParse(str.Substring(3, 1), out int byteSize) || byteSize < 1 || 4 < byteSize)
			{
				throw new FormatException("Missing or invalid byte size!");
			}

			str = str.Split(']').First();
			indexer += str.Length + 1;

			str = str.Split('[').Last();

			long value;
			if (str.Contains("0x"))
			{
				str = str.Substring(2);
				value = long.Parse(str, System.Globalization.NumberStyles.HexNumber);

			}
			else if (long.TryParse(str, out long tmp1))
			{
				value = tmp1;

			}
			else if (long.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long tmp2))
			{
				value = tmp2;
			}
			else
			{
				throw new FormatException("Invalid numeric value!");
			}

			switch (byteSize)
			{
				case 1:
					if (value < 0 || byte.MaxValue < value)
					{
						throw new ArgumentOutOfRangeException($"Value for tag '#XL{byteSize}' is {value}");
					}

					break;

				case 2:
					if (value < 0 || ushort.MaxValue < value)
					{
						throw new ArgumentOutOfRangeException($"Value for tag '#XL{byteSize}' is {value}");
					}

					break;

				case 4:
					if (value < 0 || uint.MaxValue < value)
					{
						throw new ArgumentOutOfRangeException($"Value for tag '#XL{byteSize}' is {value}");
					}

					break;
			}

			return BitConverter.GetBytes(value).Reverse().Skip(8 - byteSize).ToArray().Reverse().ToArray();
		}

		/// <summary>
		/// Takes two hex digits of either case, the first as the high nibble, so 'A' and '5' give
		/// 0xA5.
		/// </summary>
		internal static byte HexCharToByte(char first, char second)
		{
			byte result;

			// first character
			if ('0' <= first && first <= '9')
			{
				result = (byte)((first - '0') << 4);
			}
			else if ('A' <= first && first <= 'F')
			{
				result = (byte)(((first - 'A') + 10) << 4);
			}
			else if ('a' <= first && first <= 'f')
			{
				result = (byte)(((first - 'a') + 10) << 4);
			}
			else
			{
				throw new FormatException("Invalid command");
			}

			// second character
			if ('0' <= second && second <= '9')
			{
				result = (byte)(result + (byte)(second - '0'));
			}
			else if ('A' <= second && second <= 'F')
			{
				result = (byte)(result + (byte)((second - 'A') + 10));
			}
			else if ('a' <= second && second <= 'f')
			{
				result = (byte)(result + (byte)((second - 'a') + 10));
			}
			else
			{
				throw new FormatException("Invalid command");
			}

			//Return
			return result;
		}

		/// <summary>
		/// indexer is at '#'. The character after "#X" selects the tag kind.
		/// </summary>
		internal static byte[] InterpretHashXExpression(string protocol, ref int indexer)
		{
			switch (protocol[indexer + 2])
			{
				case 'B':
				case 'L':
					return ConvertHashValueTag(protocol, ref indexer);

				case 'S':
					return ConvertHashStringTag(protocol, ref indexer);

				case 'E':
					return ConvertHashEnumTag(protocol, ref indexer);

				default:
					throw new FormatException("Invalid hash expression \"#X" + protocol[indexer + 2] + "\"!");
			}
		}

		/// <summary>
		/// There are three escape forms. "#C" plus one more character appends the checksum of the
		/// bytes collected so far. "#X..." reads a tag. "#hh" is one literal hex byte.
		/// </summary>
		internal static byte[] InterpretHashExpression(string protocol, ref int indexer, List<byte> byteList)
		{
			if (protocol[indexer] != '#')
			{
				throw new FormatException("Invalid command");
			}

			byte[] conversion;

			switch (protocol[indexer + 1])
			{
				case 'C':
					conversion = new[] { CalculateChecksum(byteList.ToArray()) };
					// The character after 'C' is skipped without being checked.
					indexer += 3;
					break;

				case 'X':
					conversion = InterpretHashXExpression(protocol, ref indexer);
					break;

				default:
					conversion = new[] { HexCharToByte(protocol[indexer + 1], protocol[indexer + 2]) };
					indexer += 3;
					break;
			}

			return conversion;
		}

		/// <summary>
		/// Two's complement of the low byte of the sum, so the bytes plus this checksum sum to 0
		/// modulo 256. 01 02 gives FD. An empty array gives 0.
		/// </summary>
		public static byte CalculateChecksum(Byte[] array)
		{
			return (byte)(~(Byte)array.Sum(b => b) + 1);
		}

		/// <summary>
		/// True when the byte sum is 0 modulo 256, as for bytes followed by their CalculateChecksum
		/// result. An empty sequence gives true.
		/// </summary>
		public static bool CheckChecksum(this IEnumerable<byte> bytesList)
		{
			int sum = (byte)bytesList.Select(c => (int)c).Sum();
			return sum == 0;
		}

		/// <summary>
		/// Expands a command string into bytes. Plain characters become their low byte, and '#'
		/// starts an escape. "AB#0D" gives 41 42 0D. Strings shorter than two characters are
		/// rejected.
		/// </summary>
		public static List<byte> ConvertProtocol(this string protocol)
		{
			if (protocol.Length < 2)
			{
				throw new FormatException("Invalid command!");
			}

			List<byte> byteList = new List<byte>();
			int indexer = 0;

			while (indexer < protocol.Length)
			{
				if (protocol[indexer] == '#') //Hex Symbol
				{
					// The checksum escape sees only bytes added before it. "#01#02" followed by
					// "#C" and any character gives 01 02 FD.
					byte[] conversion = InterpretHashExpression(protocol, ref indexer, byteList);
					byteList.AddRange(conversion);
				}
				else
				{
					byteList.Add((byte)protocol[indexer]);
					indexer += 1;
				}
			}

			return byteList;
		}
	}
}
