/*
 * Holds one address as a display name plus an email address, and parses and prints the "Name"
 * <addr> form.
 */
using System;
using System.Text.RegularExpressions;


namespace Belririo.SecureMail
{
	[Serializable()]
	public class EmailAddressTuple
	{
		#region variables
		private static Regex ParsingRegex = new Regex(@"^\s*(((""(?<FullName>[^""]*)"")|(?<FullName>[^<]*))\s*<\s*(?<Email>[^>]*)\s*>\s*)|(?<Email>.*)\s*$", RegexOptions.Compiled);
		private string m_strName;
		private string m_strEmailAddress;
		#endregion

		#region Constructors
		public EmailAddressTuple(string Name, string EmailAddress)
		{
			this.Name = Name;
			this.EmailAddress = EmailAddress;
		}
		public EmailAddressTuple()
		{

		}
		#endregion

		#region Functions
		public static EmailAddressTuple  Parse(string EmailSource)
		{
			Match oMatch = ParsingRegex.Match(EmailSource);
			if (oMatch == null || !oMatch.Success)
			{
				return null;
			}
			EmailAddressTuple retVal = new EmailAddressTuple();
			retVal.Name = oMatch.Groups["FullName"].Value.Trim();
			retVal.EmailAddress = oMatch.Groups["Email"].Value.Trim();
			return retVal;
		}
		#endregion
		
		public string Build()
		{
			if (Belririo.Tools.IsEmpty(Name))
			{
				return EmailAddress;
			}
			return '"' + Name +  '"' + '<' + EmailAddress + '>';
		}
		public override string ToString()
		{
			return Build();
		}

		public string Name
		{
			get
			{
				return m_strName;
			}
			set
			{
				m_strName = value;
			}
		}
		public string EmailAddress
		{
			get
			{
				return m_strEmailAddress;
			}
			set
			{
				m_strEmailAddress = value;
			}
		}
	}
}
