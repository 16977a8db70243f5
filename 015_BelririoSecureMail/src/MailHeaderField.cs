/*
 * Represents one mail header line as a name, a body and an Encoding, and converts between that
 * form and raw bytes. Parse unfolds continuation lines, splits name from body with
 * RFCPrimitives.NameBodyParser, and decodes RFC 2047 encoded-words in the body. Build passes
 * "Name: Body" plus CRLF through EncodingRFC2047, which wraps non-ASCII runs in Q encoded-words
 * and folds long lines.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Belririo;
using Belririo.SecureMail.Tree;


namespace Belririo.SecureMail
{
	public class MailHeaderField
	{
		/// <summary>
		/// Matches any NUL, CR, LF or non-ASCII character, or the text "=?"; each match marks text
		/// that has to go into an encoded-word.
		/// </summary>
		private static Regex RFC2047Validator = new Regex("([^\\x01-\\x09\\x0B\\x0C\\x0E-\\x7F])|(=\\?)", RegexOptions.Multiline | RegexOptions.Compiled);
		private string m_strName = "";
		private string m_strBody = "";
		private Encoding m_oEncoding = Encoding.ASCII;

		public MailHeaderField()
		{
		}
		public MailHeaderField(string Name, string Body)
		{
			this.Name = Name;
			this.Body = Body;
		}
		public MailHeaderField(string Name, string Body, Encoding Encoding)
		{
			this.Name = Name;
			this.Body = Body;
			this.Encoding = Encoding;
		}

		public static MailHeaderField Parse(MailPart Source)
		{
			return Parse(Source.GetBytes());
		}
		private static MailHeaderField Parse(byte[] aSource)
		{
			// tmp space to store unfolded header
			char[] chars = new char[aSource.Length];
			int tmpPos = 0;

			// unfolding
			int i = 2;
			// i runs two bytes ahead of the byte being copied, so a CRLF and the byte after it can
			// be tested first. Example: A:\r\n b becomes A:b, because the CR, the LF and the one
			// space or tab are all dropped.
			for (; i < aSource.Length; i++)
			{
				// CRLF + WSP - folding signature  (SP or HT)
				if (aSource[i-2] == 13 && aSource[i-1] == 10)
				{
					if (aSource[i] == 9 || aSource[i] == 32)
					{
						i += 2;
						continue;
					}
				}

				// writing char from buffer into "unfolded" tmp space
				chars[tmpPos++] = (char)aSource[i-2];
			}
			// The lagging index leaves up to two trailing bytes uncopied, and these lines copy
			// them. Fewer are copied when a fold skip moved i past the end, and a one-byte input
			// still gets its byte.
			if (i < aSource.Length+2)
				chars[tmpPos++] = (char)aSource[i++ - 2];
			if (i < aSource.Length+2)
				chars[tmpPos++] = (char)aSource[i++ - 2];
			
			// unfolded data
			string data = new string(chars, 0, tmpPos);




			// retrieving Field Name andBody
			Match oMatch = RFCPrimitives.NameBodyParser.Match(data);
			if (oMatch == null || !oMatch.Success)
			{
				return null;
			}
			MailHeaderField headerField = new MailHeaderField();
			headerField.Name = oMatch.Groups["Name"].Value.Trim();
			try
			{
				// Encoded-words are decoded to Unicode text; if decoding throws, the trimmed raw
				// body is kept.
				headerField.Body = DecodingRFC2047(oMatch.Groups["Body"].Value.Trim(),System.Text.Encoding.Unicode);
			}
			catch
			{
				headerField.Body = oMatch.Groups["Body"].Value.Trim();
			}
			return headerField;
		}
		public virtual byte[] Build()
		{
			return Build(Encoding);
		}
		public virtual byte[] Build(Encoding BuildEncoding)
		{
			// The trailing CRLF is part of the string because EncodingRFC2047 strips it again for
			// non-ASCII encodings.
			return EncodingRFC2047(Name + ": " + Body + "\r\n", BuildEncoding);
		}

		/// <summary>
		/// Name, Body and Encoding never hold null: a null Name or Body becomes an empty string,
		/// and a null Encoding becomes ASCII.
		/// </summary>
		public string Name
		{
			get
			{
				return m_strName;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				m_strName = value;
			}
		}
		public virtual string Body
		{
			get
			{
				return m_strBody;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				m_strBody = value;
			}
		}
		public virtual Encoding Encoding
		{
			get
			{
				return m_oEncoding;
			}
			set
			{
				if (value == null)
				{
					value = Encoding.ASCII;
				}
				m_oEncoding = value;
			}
		}


		/// <summary>
		/// Source has to end with CRLF whenever SourceEncoding is not ASCII. One Q encoded-word
		/// span runs from the first match to the last; it is widened to the whole words at its
		/// ends, and text outside the span is left as it is.
		/// </summary>
		internal static byte[]  EncodingRFC2047(string Source, Encoding SourceEncoding)
		{
			string strSource = Source;
			// With an ASCII encoding no encoded-words are made, and the text is only split by
			// Belririo.Convert.SplitString at width 78.
			if (!SourceEncoding.Equals(System.Text.Encoding.ASCII))
			{
				strSource = strSource.Substring(0, strSource.Length - 2);
				MatchCollection matches = RFC2047Validator.Matches(strSource);
				if (matches.Count > 0)
				{
					// The head begins with a space so that later encoded-words stay separated; the
					// first word uses the head without that space.
					string EncodingHead = " =?" + SourceEncoding.HeaderName + "?Q?";
					string EncodingTail = "?=";
					int encodingStart = matches[0].Index;
					while (encodingStart > 0 && strSource[encodingStart- 1] != ' ') encodingStart--;
													
					int encodingEnd = ((System.Text.RegularExpressions.Capture)matches[matches.Count-1]).Index + ((System.Text.RegularExpressions.Capture)matches[matches.Count-1]).Length;
					while (encodingEnd < strSource.Length && strSource[encodingEnd] != ' ') encodingEnd++;

					string encodingSource = System.Text.Encoding.ASCII.GetString(RFCCodes.EncodeQuotedPrintable(SourceEncoding.GetBytes(strSource.Substring(encodingStart, encodingEnd - encodingStart)), -1).Join());
					// Q encoding inside an encoded-word cannot carry a literal '?', space or tab,
					// so these become =3F, '_' and =09.
					encodingSource = encodingSource.Replace("?", "=3F").Replace(" ", "_").Replace("\t", "=09");
					string nonEncStart = strSource.Substring(0, encodingStart);
					string nonEncEnd = strSource.Substring(encodingEnd);

					// Start
					strSource = "";

					#region case when the first portion is bigger than 78 chars
					try
					{
						while (nonEncStart.Length > 0)
						{
							// Cuts the prefix into 75-character lines ending in CRLF and a space.
							// Once fewer than 75 remain, Substring throws, the catch ends the
							// loop, and the rest is appended below. Example: 160 characters give
							// two full lines with 10 left over.
							strSource += nonEncStart.Substring(0, 75) + "\r\n ";
							nonEncStart = nonEncStart.Substring(75);
						}
					}
					catch
					{
					}
					#endregion

					strSource += nonEncStart;
					int CharsCount = nonEncStart.Length;
					// Encoded Part (Begin)
					string LocalEncodingHead = EncodingHead.Substring(1);

					#region Encoded Part
					try
					{
						bool first = true;
						// The loop ends when the remainder is too short for allowed, because
						// indexing or Substring throws; the remainder is then written as the last
						// word below.
						while (encodingSource.Length > 0)
						{
							// The room on this line is 75 minus the head, the tail and the plain
							// text already on it. Example: a head of =?utf-8?Q? is 10 characters,
							// the tail is 2, and 20 prefix characters leave allowed at 43.
							int allowed = 75 - LocalEncodingHead.Length - EncodingTail.Length - CharsCount;
							// Backs off so that an =XX escape is never cut.
							if (encodingSource[allowed-2] == '=') allowed -= 2;
							if (encodingSource[allowed-1] == '=') allowed--;
							// Shrinks further while the cut would split a multi-byte character,
							// stepping back three over an escape or one over a literal.
							while (allowed > 3 && SplitsCharacter(encodingSource.Substring(0, allowed), SourceEncoding))
								allowed -= (encodingSource[allowed-3] == '=') ? 3 : 1;
							
							strSource += LocalEncodingHead + encodingSource.Substring(0, allowed) + EncodingTail + "\r\n ";
							
							encodingSource = encodingSource.Substring(allowed);
							CharsCount = 0;
							
							if (first)
							{
								first = false;
								LocalEncodingHead = EncodingHead;
							}
						}
					}
					catch
					{
					}
					#endregion

					strSource += LocalEncodingHead + encodingSource + EncodingTail;
					// CharsCount is now the length of the current output line, so the trailing
					// text can fill that line up to 75.
					CharsCount += LocalEncodingHead.Length + EncodingTail.Length + encodingSource.Length;
					// Non Encoded Part (End)
					#region case when the last portion is bigger than 78 chars
					try
					{
						while (nonEncEnd.Length > 0)
						{
							strSource += nonEncEnd.Substring(0, 75 - CharsCount) + "\r\n ";
							nonEncEnd = nonEncEnd.Substring(75 - CharsCount);
							CharsCount = 0;
						}
					}
					catch
					{
					}
					#endregion

					strSource += nonEncEnd + "\r\n";


					// The lines are folded already, so the bytes go out without SplitString.
					return System.Text.Encoding.ASCII.GetBytes(strSource);
				}
				else
					strSource += "\r\n";
			}
			return System.Text.Encoding.ASCII.GetBytes(Belririo.Convert.SplitString(strSource, " ", "", 78));				
		}
		/// <summary>
		/// Decodes the Q text and compares the decoder's character count without and with flushing;
		/// a difference means the bytes end inside a character.
		/// </summary>
		private static bool SplitsCharacter(string QEncoded, Encoding CharEncoding)
		{
			byte[] bytes = RFCCodes.DecodeQuotedPrintable(new MailPart(System.Text.Encoding.ASCII.GetBytes(QEncoded)));
			System.Text.Decoder decoder = CharEncoding.GetDecoder();
			return decoder.GetCharCount(bytes, 0, bytes.Length, false) != decoder.GetCharCount(bytes, 0, bytes.Length, true);
		}
		internal static string  DecodingRFC2047(byte[] EncodedData, Encoding OutputEncoding)
		{
			return DecodingRFC2047(OutputEncoding.GetString(EncodedData), OutputEncoding);
		}
		internal static string  DecodingRFC2047(string EncodedData, Encoding OutputEncoding)
		{
			string data = EncodedData;
			MatchCollection matches = RFCPrimitives.RFC2047Tokens.Matches(data);

			int i = matches.Count;
			// Works from the last match back, so each replacement leaves the indexes of earlier
			// matches valid.
			while (i-- > 0)
			{
				string Encoding = matches[i].Groups["Encoding"].Value.ToLower();
				string encodedData = matches[i].Groups["EncodedData"].Value.Trim();
				System.Text.Encoding encoding = null;
				try
				{

					encoding = System.Text.Encoding.GetEncoding(matches[i].Groups["CharSet"].Value.ToLower());
				}
				catch
				{
				}
				// A charset name that GetEncoding cannot resolve falls back to OutputEncoding.
				if (encoding == null)
				{
					encoding = OutputEncoding;
				}

				byte[] decEncodedData = null;
				if (Encoding.Equals("q"))
				{
					// In Q form '_' stands for a space, so the space is restored before
					// quoted-printable decoding.
					encodedData = encodedData.Replace('_', ' ');
					decEncodedData = RFCCodes.DecodeQuotedPrintable(new MailPart(encoding.GetBytes(encodedData)));
				}
				else if (Encoding.Equals("b"))
				{
					decEncodedData = RFCCodes.DecodeBase64(new MailPart(encoding.GetBytes(encodedData)));
				}
				// An encoding letter other than q or b leaves the trimmed encoded text in place of
				// the whole token.
				if (decEncodedData != null)
				{
					// encoding
					decEncodedData = System.Text.Encoding.Convert(encoding, OutputEncoding, decEncodedData);
					encodedData = OutputEncoding.GetString(decEncodedData);;
				}

				data = data.Remove(((System.Text.RegularExpressions.Capture)matches[i]).Index, ((System.Text.RegularExpressions.Capture)matches[i]).Length).Insert(((System.Text.RegularExpressions.Capture)matches[i]).Index, encodedData);
			}


			return data;
		}
	}
}
