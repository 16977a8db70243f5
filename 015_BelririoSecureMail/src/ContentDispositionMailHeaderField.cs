/*
 * Holds a Content-Disposition header as a disposition value plus a table of named parameters.
 * Setting Body parses the text with BodyParser and refills the table through the indexer, and
 * reading Body rebuilds the text with every parameter value in double quotes. Parameters live in
 * two hashtables keyed by lower-cased name: one holds the value and one holds the spelling last
 * used, and the indexer adds or removes both together.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Belririo;
using System.Collections;


namespace Belririo.SecureMail
{
	public class ContentDispositionMailHeaderField : MailHeaderField
	{
		private Hashtable m_oParameters = new Hashtable();
		private Hashtable m_oParameterNames = new Hashtable();
		private string m_strContentDisposition = "";
		/// <summary>
		/// Text before the first ';' or '=' becomes the disposition, and each '; name=value' pair,
		/// with optional quotes, is captured; values cannot hold ';' or '"'. Example: attachment;
		/// filename="a.txt" gives attachment and filename -&gt; a.txt.
		/// </summary>
		private Regex BodyParser = new Regex(@"^\s*(?<ContentDisposition>[^;=]*)\s*(?<Parameter>;\s*(?<ParameterName>[^=]*)\s*=\s*""{0,1}(?<ParameterValue>[^;""]*)""{0,1}\s*)*$", RegexOptions.Compiled);

		public ContentDispositionMailHeaderField() 
		{
			Name = "Content-Disposition";
			Body = "attachment";
		}
		public ContentDispositionMailHeaderField(string Body) 
		{
			Name = "Content-Disposition";
			this.Body = Body;
		}
		public ContentDispositionMailHeaderField(MailHeaderField Field) 
		{
			Name = Field.Name;
			Body = Field.Body;
			Encoding = Field.Encoding;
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
				// Null removes the parameter. Lookups and writes ignore case, so FileName and
				// filename are one entry.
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
				StringBuilder builder = new StringBuilder(m_strContentDisposition);
				// Hashtable enumeration order is not insertion order, so the parameters may come
				// out in a different order than they were set.
				foreach (string ParameterName in m_oParameters.Keys)
				{
					builder.Append("; ");
					builder.Append(m_oParameterNames[ParameterName] as string);
					builder.Append("=\"");
					builder.Append(m_oParameters[ParameterName] as string);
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
				// Text that does not fit the grammar, such as a=b, becomes the whole disposition,
				// and the earlier parameters are kept.
				if (!oMatch.Success)
				{
					m_strContentDisposition = value;
					return;
				}
				m_oParameters.Clear();
				m_oParameterNames.Clear();
				m_strContentDisposition = oMatch.Groups["ContentDisposition"].Value;
				// Name and value captures pair up by index; a repeated name keeps its last value.
				for (int i = 0; i < oMatch.Groups["ParameterName"].Captures.Count; i++)
				{
					this[oMatch.Groups["ParameterName"].Captures[i].Value] = oMatch.Groups["ParameterValue"].Captures[i].Value;
				}
			}
		}

		public virtual string MailPartContentDisposition
		{
			get
			{
				string FoundValue = m_strContentDisposition;
				if (FoundValue == null)
				{
					FoundValue = "";
				}
				return FoundValue;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				m_strContentDisposition = value;
			}
		}
		public virtual string MailPartFileName
		{
			get
			{
				string FoundValue = m_oParameters["filename"] as string;
				return FoundValue;
			}
			set
			{
				this["filename"] = value;
			}
		}
	}
}
