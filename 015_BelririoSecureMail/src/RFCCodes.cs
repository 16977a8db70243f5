using System;
using Belririo.Collections;

using Belririo.SecureMail.Tree;

namespace Belririo.SecureMail
{
	// This class has names that violate the Microsoft naming scheme.
	// The names are as they were spelled in the RFC, and this way, we prevent tryingt to remember wether
	// to capitalize a name, or wether that name implies e.g. quoted_printable instead of quoted-printable.


	public class RFCCodes
	{
		private RFCCodes()
		{
		}


		/// <summary>
		/// Decodes quoted-printable: "=XX" becomes one byte, "=" before a line break is a soft
		/// break and is dropped, other bytes are copied unchanged.
		/// </summary>
		public static byte[] DecodeQuotedPrintable(MailPart Encoded)
		{
			int Start = 0;
			ByteArrayCollection retVal = new ByteArrayCollection();

			for(int i = 0; i < Encoded.Length; i++)
			{
				// This becomes a hex escape char
				if(Encoded[i] == '=')
				{
					if((Encoded.Length-2 > i && Encoded[i+1] == '\r' && Encoded[i+2] == '\n') || (Encoded.Length-1 > i && (Encoded[i+1] == '\r' || Encoded[i+1] == '\n')))
					{
						// Soft line break
						if(Start < i)
							retVal.Add(Encoded.GetRange(Start, i-1));
						// Steps past the line-break bytes so the next copied run starts after
						// them.
						i += (Encoded.Length-2 > i && Encoded[i+1] == '\r' && Encoded[i+2] == '\n') ? 2 : 1;
						Start = i+1;
					}
					else
					{
						// If the two bytes after "=" are not hex, the exception is swallowed and
						// Start is left alone, so the "=" and what follows are copied as literal
						// text.
						try
						{
							// GetRange takes a first and last index here, so this reads exactly
							// the two bytes after "=".
							string b = System.Text.Encoding.ASCII.GetString(Encoded.GetRange(i+1, i+2));
							
							byte act = byte.Parse(b, System.Globalization.NumberStyles.AllowHexSpecifier);
							if(Start < i)
								retVal.Add(Encoded.GetRange(Start, i-1));
							retVal.Add(act);
							i += 2;
							Start = i+1;
						}
						catch{}
					}
				}
			}

			if(Start < Encoded.Length)
			{
				retVal.Add(Encoded.GetRange(Start, Encoded.Length-1));
			}
				

			retVal.Join();
			return retVal.Join();
		}


		public static ByteArrayCollection EncodeQuotedPrintable(byte[] ToEncode)
		{
			return EncodeQuotedPrintable(ToEncode, 76);
		}


		/// <summary>
		/// Encodes in two passes: first escape the bytes that need it, then insert soft line breaks
		/// so no line passes MaxLineLength.
		/// </summary>
		public static ByteArrayCollection EncodeQuotedPrintable(byte[] ToEncode, int MaxLineLength)
		{
			int Start = 0;
			MailPart mp = new MailPart(ToEncode);
			ByteArrayCollection bac = new ByteArrayCollection();

			// Step 1: Encode all characters that must be encoded.
			for(int i = 0; i < ToEncode.Length; i++)
			{
				// Crlfs get removed. No problem there.
				if(ToEncode.Length > i+1 && ToEncode[i] == '\r' && ToEncode[i+1] == '\n')
				{
					// Skip past the LF
					i++;
					continue;
				}

				// Escaped chars 
				if(ToEncode[i] < '!' || ToEncode[i] > '<')
				{
					// now if it is between ! and <, and the rfc-text says ! is escaped,
					// and so on, then why does the rfc-text note that these chars ARE escaped?

					if(ToEncode[i] < '>' || ToEncode[i] > '~')
					{
						// Tabs and spaces only get escaped at the end of a line
						if((ToEncode[i] != ' ' && ToEncode[i] != '\t') || (ToEncode.Length == i+1 || ((ToEncode[i+1] == '\r' || ToEncode[i+1] == '\n'))))
						{
							// Single-digit values are zero-padded, so byte 0x0A gives "A" and then
							// "=0A".
							string hs = ToEncode[i].ToString("X");
							byte[] toAdd;
							
							if(hs.Length == 1)
								toAdd = new byte[]{ (byte)'=', (byte)'0', (byte)hs[0] };
							else
								toAdd = new byte[]{ (byte)'=', (byte)hs[0], (byte)hs[1] };

							// Copies the unescaped run before this byte. CRLF pairs were skipped,
							// so they stay in that run and keep real line breaks.
							if(Start < i)
								bac.Add(mp.GetRange(Start, i-1));
							bac.Add(toAdd);

							Start = i + 1;
						}
					}
				}
			}

			if(Start < ToEncode.Length)
			{
				bac.Add(mp.GetRange(Start, ToEncode.Length-1));
			}


			// Step 2: Insert CRLF's to control line lengths
			if(MaxLineLength > 5)
			{
				int LineLength; // Keeps track of the line length
				int EscapeOffset; // Keeps track of escaped characters
				int CRLFOffset;
				int FirstSkipped;
				int LastSkipped;

				EscapeOffset = -1;
				LineLength = -1;
				CRLFOffset = -1;
				Start = 0;
				FirstSkipped = -1;
				LastSkipped = -1;
				
				mp = new MailPart(bac.Join());
				bac = new ByteArrayCollection();

				for(int i = 0; i < mp.Length; i++)
				{
					// Keep track of line lengths
					LineLength++;

					// Escaped characters are three characters long
					if(EscapeOffset > 1)
					{
						EscapeOffset = -1;
					}

					// Start waiting for an escaped characters
					if(EscapeOffset > -1)
						EscapeOffset++;

					
					// Spaces appear at the end of a line, this has to be taken into account
					if(CRLFOffset > 0)
					{
						CRLFOffset = EscapeOffset = FirstSkipped = LastSkipped = LineLength = -1;
					}

					// Now start waiting for a space...
					if(CRLFOffset > -1)
					{
						CRLFOffset++;
					}

					// Waiting not, if in escape characters, or anywhere near the end of the line
					if(EscapeOffset < 0 && CRLFOffset < 0)
					{
						// Split points are remembered only outside an "=XX" escape and away from a
						// line end, so a soft break never cuts an escape in two.
						FirstSkipped = LastSkipped;
						LastSkipped = i;
					}
					

					// ...and recognize that I may be in the middle of an encoded character
					if(mp[i] == '=')
					{
						EscapeOffset = 0;
					}

					if(mp[i] == '\r')
					{
						CRLFOffset = 0;
					}

					// No soft break is added just before a real CR, because the line ends there
					// anyway.
					if(LineLength >= MaxLineLength && i+1<mp.Length && mp[i+1] != '\r')
					{
						bac.Add(mp.GetRange(Start, FirstSkipped-1));
						bac.Add(new byte[]{ (byte)'=', (byte)'\r', (byte)'\n' });
						Start = FirstSkipped;
						// The bytes already past the split point count toward the new line.
						LineLength = i - FirstSkipped;

						// Nothing since...
						FirstSkipped = LastSkipped = -1;
					}
				}

				if(Start < mp.Length)
				{
					bac.Add(mp.GetRange(Start, mp.Length-1));
				}
			}

			return bac;
		}
		


		public static byte[] DecodeBase64(MailPart EncodedData)
		{
			return System.Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(EncodedData.GetBytes()));
		}


		public static byte[] EncodeBase64(byte[] ToEncode)
		{
			return EncodeBase64(ToEncode, 76);
		}


		public static byte[] EncodeBase64(byte[] ToEncode, int MaxLineLength)
		{
			// A limit below 1 gives base64 as one unbroken line.
			if(MaxLineLength < 1)
				return System.Text.Encoding.ASCII.GetBytes(System.Convert.ToBase64String(ToEncode));
			return System.Text.Encoding.ASCII.GetBytes(Belririo.Convert.SplitString(System.Convert.ToBase64String(ToEncode), MaxLineLength));
		}
	}
}
