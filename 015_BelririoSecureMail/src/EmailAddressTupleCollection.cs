/*
 * Keeps a list of EmailAddressTuple items built from separated address strings, and joins them
 * back into one comma-separated line. The typed Add overloads drop null or blank entries, and
 * Add(object) is hidden by a throwing version.
 */
using System;
using System.Text;
using System.Collections;


namespace Belririo.SecureMail
{
	public class EmailAddressTupleCollection : ArrayList
	{



		#region Constructors
		public EmailAddressTupleCollection()
		{
		}
		public EmailAddressTupleCollection (params string[] Sources) : this()
		{
			if (Sources == null)
			{
				return;
			}
			foreach (string Source in Sources)
			{
				Add(Source);
			}
		}
		public EmailAddressTupleCollection (string Source, char AddressSeparator) : this()
		{
			if (Source == null)
			{
				return;
			}
			Add(Source, AddressSeparator);
		}
		#endregion

		#region Functions
		public void Add(EmailAddressTuple Tuple)
		{
			if (Tuple == null)
			{
				return;
			}
			base.Add(Tuple);
		}
		public int Add(string EmailAddresses, char AddressSeparator)
		{
			if (EmailAddresses == null)
			{
				return 0;
			}
			string[] aEmailAddresses = EmailAddresses.Split(AddressSeparator);
			int retVal = 0;
			foreach (string EmailAddress in aEmailAddresses)
			{
				EmailAddressTuple o = EmailAddressTuple.Parse(EmailAddress);
				// Blank segments are skipped, so "a@b, ,c@d" adds two tuples and returns 2.
				if (o != null && EmailAddress.Trim().Length > 0)
				{
					Add(o);
					retVal++;
				}
			}
			return retVal;
		}
		public int Add(string EmailAddresses)
		{
			return Add(EmailAddresses, ',');
		}
		/// <summary>
		/// Hiding applies only to calls made through this type; a call through an ArrayList or
		/// IList reference still reaches the base method.
		/// </summary>
		public new void  Add(object Tuple)
		{
			throw new System.InvalidOperationException("The method EmailAddressTupleCollection.Add(object) cannot be called");
		}
		#endregion

		public string Build()
		{
			StringBuilder builder = new StringBuilder();
			foreach (EmailAddressTuple Tuple in this)
			{
				builder.Append(Tuple.Build());
				builder.Append(',');
			}
			// Drops the trailing comma; an empty list yields an empty string.
			if (builder.Length > 0)
				builder.Remove(builder.Length-1, 1);			

			return builder.ToString();
		}
		public override string ToString()
		{
			return Build();
		}
		public string[] GetAllEmailAddresses()
		{
			string[] retVal = new string[this.Count];
			int i = 0;
			foreach (EmailAddressTuple Tuple in this)
			{
				retVal[i++] = Tuple.EmailAddress;
			}
			return retVal;
		}
		public new EmailAddressTuple this[int Index]
		{
			get
			{
				// Items that are not tuples read as null.
				return base[Index] as EmailAddressTuple;
			}
			set
			{
				base[Index] = value;
			}
		}
	}
}
