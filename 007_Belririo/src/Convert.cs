namespace Belririo {
	using System;
	using System.Text;
	using System.Text.RegularExpressions;

	public class Convert {
		private Convert() {
		}

		#region Spliting string on lines

		public static string SplitString(string Source, int MaxLineLength) {
			return SplitString(Source, "", "", MaxLineLength);
		}

		public static string SplitString(string Source, string CharsOnEndOfLine, int MaxLineLength) {
			return SplitString(Source, "", CharsOnEndOfLine, MaxLineLength);
		}

		public static string SplitString(string Source, string CharsOnStartOfNewLine, string CharsOnEndOfLine,
			int MaxLineLength) {
			// The prefix and suffix must leave at least one character per line, or the loop below
			// could not advance.
			if ((CharsOnEndOfLine.Length + CharsOnStartOfNewLine.Length) >= MaxLineLength) {
				throw new InvalidOperationException("The added characters cannot be greater than the maximal line length.");
			}
			// Each match carries its own leading line break, so breaks in Source are kept and only
			// long lines are cut.
			MatchCollection mSplitedLines = SplitingReg.Matches(Source);
			StringBuilder sResult = new StringBuilder();
			int nMaxCharsOnLine = MaxLineLength - CharsOnStartOfNewLine.Length;
			int nMaxSplitedCharsOnLine = MaxLineLength - CharsOnStartOfNewLine.Length - CharsOnEndOfLine.Length;
			string sNewLineSequence = CharsOnEndOfLine + "\r\n" + CharsOnStartOfNewLine;
			foreach(Match mSplitedLine in mSplitedLines) {
				int nPosition = 0;
				int nAdded = CharsOnStartOfNewLine.Length;
				string sLine = mSplitedLine.Value;

				// A line is cut only while the rest is longer than MaxLineLength. The first chunk
				// of each source line gets nAdded extra chars because it carries no start prefix;
				// later chunks have room only for the split length. Example: max 10, start "> ",
				// end "=" gives cuts of 9, then 7.
				while(nPosition + nAdded + nMaxCharsOnLine < sLine.Length) {
					sResult.Append(sLine.Substring(nPosition, nMaxSplitedCharsOnLine + nAdded));
					sResult.Append(sNewLineSequence);
					nPosition += nMaxSplitedCharsOnLine + nAdded;
					nAdded = 0;
				}
				sResult.Append(sLine.Substring(nPosition));
			}
			return sResult.ToString();
		}

		#endregion

		public static int ToInt32(object oValue) {
			return System.Convert.ToInt32(oValue);
		}

		public static long ToInt64(object oValue) {
			return System.Convert.ToInt64(oValue);
		}

		public static string ToBase64String(byte[] aBuffer, int nMaxLineLength) {
			if (aBuffer == null) {
				return null;
			}

			if (aBuffer.Length < 1) {
				return "";
			}

			string sBase64 = System.Convert.ToBase64String(aBuffer);
			return SplitString(sBase64, nMaxLineLength);
		}

		/// <summary>
		/// Convert an array of bytes to hexdecimal string and each two 
		/// hexdecimal chars is splitted by ':'.
		/// </summary>
		/// <param name="aBytes">Array to convert to string.</param>
		/// <returns>Hexdecimal string.</returns>
		public static string ToHexStringSeperatedWithDoubleDot(byte[] aBytes) {
			if (aBytes == null) {
				return null;
			}

			if (aBytes.Length < 1) {
				return "";
			}
			StringBuilder sResult = new StringBuilder();
			foreach (byte iB in aBytes) {
				string sHex = iB.ToString("X");
				// Leading zero bytes are skipped until the first nonzero byte. Example: {0x00,
				// 0x0A, 0x05} gives "A:05".
				if (!sHex.Equals("0") || sResult.Length != 0) {
					// The separator is written only between bytes, never before the first one.
					if (sResult.Length != 0) {
						sResult.Append(':');
					}
					// This pads to two digits every byte after the first one written; the first
					// written byte keeps one digit.
					if (sHex.Length == 1 && sResult.Length != 0) {
						sResult.Append('0');
					}
					sResult.Append(sHex);
				}
			}
			//if all the result is zero, then be polite and give at least one '0'.
			if (sResult.Length == 0 && aBytes.Length > 0) { 
				return "0";
			}
			return sResult.ToString();
		}

		/// <summary>
		/// Converts string to array of bytes. Loses all high bytes of original string.
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public static byte[] String2ByteArray(string strValue) {
			if (strValue == null) {
				return null;
			}
			byte[] retVal = new byte[strValue.Length];
			int nLen = strValue.Length;
			while(nLen-- > 0) {
				retVal[nLen] = (byte)strValue[nLen];
			}
			return retVal;
		}

		/// <summary>
		/// Converts array of bytes to string.
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public static string ByteArray2String(byte[] strValue) {
			if (strValue == null) {
				return null;
			}

			if (strValue.Length < 1) {
				return "";
			}

			StringBuilder sb = new StringBuilder(strValue.Length, strValue.Length);
			for (int i = 0;i < strValue.Length;i++) {
				// Each byte maps to the char with the same code, 0 to 255, so this reverses
				// String2ByteArray for such strings.
				sb.Append((char) strValue[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Makes CSV string from group of intigers /like "1,34,45,11,12"/
		/// </summary>
		/// <param name="aInts"></param>
		/// <returns></returns>
		public static string ToCSV(int[] aInts) {
			// A null array throws here; only an empty array returns "".
			if (aInts.Length < 1) {
				return "";
			}

			StringBuilder sb = new StringBuilder(2 * aInts.Length);
			foreach (int iInt in aInts) {
				sb.Append(iInt);
				sb.Append(',');
			}
			sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}

		/// <summary>
		/// Makes CSV string from strings. Last is removed.
		/// </summary>
		/// <param name="aStrings"></param>
		/// <returns></returns>
		public static string ToCSV(string[] aStrings) {
			if (aStrings.Length < 1) {
				return "";
			}
			StringBuilder sb = new StringBuilder(2 * aStrings.Length);
			foreach (string str in aStrings) {
				// Backslash and comma inside an item are escaped with a backslash so
				// StringsFromCSV can split on bare commas.
				sb.Append(ToCSVReg.Replace(str, "\\$1"));
				sb.Append(',');
			}
			// This drops the trailing comma appended after the last item.
			sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}

		/// <summary>
		/// Converts CSV to array of ints.
		/// </summary>
		/// <param name="strInts"></param>
		/// <returns></returns>
		public static int[] IntsFromCSV(string strInts) {
			if (Tools.IsEmpty(strInts)) {
				return new int[0];
			}

			MatchCollection mInts = IntsFromCSVReg.Matches(strInts);
			int[] retVal = new int[mInts.Count];
			int i = 0;
			foreach (Match m in mInts) {
				// Only runs of digits are read, so a minus sign is dropped. Example: "1,-2" gives
				// {1, 2}.
				retVal[i++] = int.Parse(m.Groups["Item"].Value);
			}
			return retVal;
		}

		/// <summary>
		/// Converts CSV to array of strings
		/// </summary>
		/// <param name="strInts"></param>
		/// <returns></returns>
		public static string[] StringsFromCSV(string strInts) {
			if (Tools.IsEmpty(strInts)) {
				return new string[0];
			}
			MatchCollection mStrings = StringsFromCSVReg.Matches(strInts);
			// The pattern can also match empty text at the end of the input, and one match is left
			// out here. Example: "a,b" gives {"a", "b"}.
			string[] retVal = new string[mStrings.Count - 1];
			int i = 0;
			foreach (Match m in mStrings) {
				if (i < retVal.Length) {
					retVal[i++] = Unescape.Replace(m.Groups["Item"].Value, "$1");
				}
			}
			return retVal;
		}

		/// <summary>
		/// Converts HTML code to plain text.
		/// </summary>
		/// <param name="strHTMLCode">  HTML string.</param>
		/// <returns>   Plain text.</returns>
		public static string Html2Txt(string strHTMLCode) {
			StringBuilder sb = new StringBuilder();
			int nSourcePosition = 0;
			// Text between tokens is copied as it is. Every tag and entity is dropped, except that
			// br becomes a newline and &nbsp; becomes a space.
			foreach(Match m in HTMLTokens.Matches(strHTMLCode)) {
				sb.Append(strHTMLCode.Substring(nSourcePosition, m.Index - nSourcePosition));
				nSourcePosition = m.Index + m.Length;
				switch (m.Groups["Tag"].Value.ToLower()) {
					case "br": {
							sb.Append('\n');
							break;
						}
					case "&nbsp;": {
							sb.Append(' ');
							break;
						}
				}
			}
			sb.Append(strHTMLCode.Substring(nSourcePosition, strHTMLCode.Length - nSourcePosition));
			return sb.ToString();
		}

		/// <summary>
		/// Converts plain text to HTML code.
		/// </summary>
		/// <param name="strTXTCode">   Plain text.</param>
		/// <returns>   HTML code.</returns>
		public static string Txt2Html(string strTXTCode) {
			// '&' is replaced first so the '&' in the later entities is not escaped a second time.
			strTXTCode = strTXTCode.Replace("&","&amp;").Replace("<","&lt;").Replace(">","&gt;").Replace("\n","\n<BR>");
			return strTXTCode;
		}

		/// <summary>
		/// The group Tag holds the tag name for elements and the whole entity, including '&amp;'
		/// and ';', for entities.
		/// </summary>
		private static Regex HTMLTokens = new Regex(
		 @"(</{0,1}(?<Tag>[a-zA-Z]*)[^>]*>|(?<Tag>\&[^;]*;))",
			RegexOptions.Multiline | RegexOptions.Compiled);

		/// <summary>
		/// Matches start at each line start or each line break, so a run of "\r\n" stays with the
		/// line it opens.
		/// </summary>
		private static Regex SplitingReg = new Regex(@"(^|\r*\n)([^\r\n]*)",
			RegexOptions.Multiline | RegexOptions.Compiled);

		private static Regex ToCSVReg = new Regex(@"([\\,])", RegexOptions.Compiled);
		private static Regex IntsFromCSVReg = new Regex(@"(?<Item>\d+)(,|$)", RegexOptions.Compiled);
		private static Regex StringsFromCSVReg = new Regex(@"(?<Item>([^,\\]|\\.)*)(,|$)", RegexOptions.Compiled);
		private static Regex Unescape = new Regex(@"\\(.)", RegexOptions.Compiled);
	}
}
