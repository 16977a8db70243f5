/*
 * Holds a Content-Type header as a media type plus a case-insensitive parameter table, parsed and
 * rebuilt in the same way as Content-Disposition. Unlike that class, reading Body passes each
 * parameter value through EncodingRFC2047 with the field's Encoding. Build swaps in the requested
 * encoding only while the body is produced. MailPartCharset turns the charset parameter into an
 * Encoding.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Belririo;
using System.Collections;


namespace Belririo.SecureMail
{
	public class ContentTypeMailHeaderField :MailHeaderField
	{
		/// <summary>
		/// Uses the same grammar as the disposition parser: the media type runs up to the first ';'
		/// or '=', followed by quoted or bare name=value pairs.
		/// </summary>
		private static Regex BodyParser = new Regex(@"^\s*(?<ContentType>[^;=]*)\s*(?<Parameter>;\s*(?<ParameterName>[^=]*)\s*=\s*""{0,1}(?<ParameterValue>[^;""]*)""{0,1}\s*)*$", RegexOptions.Compiled);
		private Hashtable m_oParameters = new Hashtable();
		private Hashtable m_oParameterNames = new Hashtable();
		private string m_strContentType = "";

		public ContentTypeMailHeaderField() 
		{
			Name = "Content-Type";
			Body = "text/plain; charset=us-ascii";
		}
		public ContentTypeMailHeaderField(string Body) 
		{
			Name = "Content-Type";
			this.Body = Body;
		}
		public ContentTypeMailHeaderField(MailHeaderField Field) 
		{
			Name = Field.Name;
			Body = Field.Body;
			Encoding = Field.Encoding;
		}

		public override byte[] Build()
		{
			return Build(Encoding);
		}
		public override byte[]  Build(Encoding BuildEncoding)
		{
			// Body reads this.Encoding, so the requested encoding is swapped in for the call and
			// restored afterwards. The line itself goes out as plain ASCII bytes with no further
			// RFC 2047 step.
			Encoding tmp = Encoding;
			Encoding = BuildEncoding;
			byte[] retVal = Encoding.ASCII.GetBytes(Name + ": " + Body + "\r\n");
			Encoding = tmp;
			return retVal;
		}

		public string this [string ParameterName]
		{
			get
			{
				string FoundValue = m_oParameters[ParameterName.ToLower()] as string;
				return FoundValue;
			}
			set
			{
				if (value == null)
				{
					m_oParameters.Remove(ParameterName.ToLower());
					m_oParameterNames.Remove(ParameterName.ToLower());
					return;
				}
				m_oParameterNames[ParameterName.ToLower()] = ParameterName;
				m_oParameters[ParameterName.ToLower()] = value;
			}
		}

		public override string Body
		{
			get
			{
				StringBuilder builder = new StringBuilder(m_strContentType);
				foreach (string ParameterName in m_oParameters.Keys)
				{
					builder.Append("; ");
					builder.Append(m_oParameterNames[ParameterName] as string);
					builder.Append("=\"");
					// Each value is run through EncodingRFC2047 with the current Encoding, and the
					// resulting ASCII bytes are turned back into text.
					builder.Append(Encoding.ASCII.GetString(EncodingRFC2047(m_oParameters[ParameterName] as string, this.Encoding)));
					builder.Append('"');
				}
				return builder.ToString();
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				Match oMatch = BodyParser.Match(value);
				// Text that cannot be parsed becomes the whole media type, and the earlier
				// parameters stay.
				if (!oMatch.Success)
				{
					m_strContentType = value;
					return;
				}
				m_oParameters.Clear();
				m_oParameterNames.Clear();
				m_strContentType = oMatch.Groups["ContentType"].Value;
				for (int i = 0; i < oMatch.Groups["ParameterName"].Captures.Count; i++)
				{
					this[oMatch.Groups["ParameterName"].Captures[i].Value] = oMatch.Groups["ParameterValue"].Captures[i].Value;
				}
			}
		}

		public virtual string MailPartContentType
		{
			get
			{
				string FoundValue = m_strContentType;
				if (FoundValue == null)
				{
					FoundValue = "text/plain";
				}
				return FoundValue;
			}
			set
			{
				if (value == null)
				{
					value = "text/plain";
				}
				m_strContentType = value;
			}
		}
		public virtual Encoding  MailPartCharset
		{
			get
			{
				try
				{
					// A missing charset passes null and an unknown name fails; both throw, and the
					// getter falls back to ASCII.
					return Encoding.GetEncoding(m_oParameters["charset"] as string);
				}
				catch
				{
				}
				return Encoding.ASCII;
			}
			set
			{
				// Stores the encoding's HeaderName; null removes the parameter.
				this["charset"] = value == null? null : value.HeaderName;
			}
		}
	}
}
