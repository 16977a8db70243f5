/*
 * Base of all template elements: it parses an element's text into a concrete subclass with its
 * parameters and supplies the output helpers subclasses use. BuildElement matches the text against
 * the parameter pattern, picks the subclass by element name, stores the unescaped name/value pairs
 * and sets the encoder from the encoder parameter. Only then does it call Init, so subclasses can
 * read their parameters there. Process is later called with a context hashtable and an output
 * buffer. Transform encodes plain values and MailToOutput writes command links, both following the
 * encoder chosen at build time.
 */
using System;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using Belririo.AML.Engine;
using Belririo.AML.Engine.Commands;
using Belririo.SecureMail;
using Belririo.SecureMail.Mime;

namespace Belririo.AML.Engine.Templates
{
    public abstract class Element
    {
        /// <summary>
        /// Matches an element name of letters and digits, then name="value" pairs. A value may not
        /// contain a bare quote, comma or backslash; each must be escaped with a backslash.
        /// Example: Password encoder="text" gives element Password with encoder set to text.
        /// </summary>
        private const string PARAMETER_PARSER = "^(?<Element>[A-Za-z0-9]+)(?<Pair>\\s+((?<Name>[A-Za-z0-9]+)\\s*=\\s*\"(?<Value>([^\",\\\\]|\\\\.)*)\"))*\\s*$";
		
		protected Element(){}

	    /// <summary>
	    /// Multiline lets ^ and $ also match at line breaks inside the body.
	    /// </summary>
	    private static Regex ParameterParser = new Regex(PARAMETER_PARSER, RegexOptions.Compiled | RegexOptions.Multiline);
		/// <summary>
		/// Removes one backslash before any character, so a\"b becomes a"b and \, becomes a comma.
		/// </summary>
		private static Regex Unescape = new Regex(@"\\(.)", RegexOptions.Compiled);

		private string m_strName = "";
		private ElementCollection m_oSubElements = new ElementCollection(new Element[0]);
		private Hashtable m_oValues = new Hashtable();
		private Template m_oBelogsTo = null;

		#region PublicProperties

		public ElementCollection SubElements
		{
			get {return m_oSubElements;}
		}

		public virtual string Name
		{
			get {return m_strName;}
		}

		public Hashtable Parameters
		{
			get {return m_oValues;}
		}

		/// <summary>
		/// Returns null for a parameter that was not given.
		/// </summary>
		public string this [string strValueName]
		{
			get {return m_oValues[strValueName] as string;}
		}

		public Template BelongsTo
		{
			get {return m_oBelogsTo;}
		}

		#endregion

		/// <summary>
		/// Returns null when the text does not match the pattern; an unrecognised element name
		/// yields an UnknownElement rather than null.
		/// </summary>
		public static Element BuildElement(Template oBelongsTo, string strBodyOfElement)
		{
			Match matched = ParameterParser.Match(strBodyOfElement);
			if (matched.Success)
			{
                Element oElement;
				switch (matched.Groups["Element"].Value)
				{
					case "ServerDisplayName": oElement = new ServerDisplayName(); break;
					case "Include": oElement = new Include(); break;
					case "ToName": oElement =  new ToName(); break;
					case "ToAddr": oElement = new ToAddr(); break;
					case "Now": oElement = new Now(); break;
					case "SuccessfulPosts": oElement = new SuccessfulPosts(); break;
					case "ResendEmailMailTo": oElement = new ResendEmailMailTo(); break;
                    case "ConditionalInclude": oElement = new ConditionalInclude(); break;
                    case "SetSubject": oElement = new SetSubject(); break;
                    case "IfPasswordNotSet": oElement = new IfPasswordNotSet(); break;
                    case "MemberSettings": oElement = new MemberSettings(); break;

                    case "MessageAuthorEmail": oElement = new Templates.MessageElements.MessageAuthorEmail(); break;
                    case "MessageAuthorName": oElement = new Templates.MessageElements.MessageAuthorName(); break;
                    case "MessageReplyMailTo": oElement = new Templates.MessageElements.MessageReplyMailTo(); break;
                    case "MessageReceivedTime": oElement = new Templates.MessageElements.MessageReceivedTime(); break;
                    case "MessageSubject": oElement = new Templates.MessageElements.MessageSubject(); break;
                    case "MessageSize": oElement = new Templates.MessageElements.MessageSize(); break;
                    case "MessageText": oElement = new Templates.MessageElements.MessageText(); break;
                    case "ForMessages": oElement = new Templates.MessageElements.ForMessages(); break;

                    case "ListName": oElement = new Templates.ListElements.ListName(); break;
                    case "ListSupervisorMailTo": oElement = new Templates.ListElements.ListSupervisorMailTo(); break;
                    case "ListAddress": oElement = new Templates.ListElements.ListAddress(); break;
                    case "ListsNames": oElement = new Templates.ListElements.ListsNames(); break;
                    case "ListsMessageSizeLimit": oElement = new Templates.ListElements.ListsMessageSizeLimit(); break;
                    case "ListSubscribeMailTo": oElement = new Templates.ListElements.ListSubscribeMailTo(); break;
                    case "ListUnsubscribeMailTo": oElement = new Templates.ListElements.ListUnsubscribeMailTo(); break;
                    
					case "CommandsWithResendCodeMailTo": oElement = new Templates.CommandElements.CommandsWithResendCodeMailTo(); break;
                    case "SubscribeMailTo":   oElement = new Templates.CommandElements.SubscribeMailTo(); break;
                    case "MessageProblemExtensions": oElement = new Templates.CommandElements.MessageProblemExtensions(); break;
                    case "ApproveMailTo": oElement = new Templates.CommandElements.ApproveMailTo(); break;
                    case "ConfirmMailTo": oElement = new Templates.CommandElements.ConfirmMailTo(); break;
                    case "DisapproveMailTo": oElement = new Templates.CommandElements.DisapproveMailTo(); break;
                    case "Password": oElement = new Templates.CommandElements.Password(); break;
			        case "ProblemCommand": oElement = new Templates.CommandElements.ProblemCommand(); break;
                    case "ProblemAddress": oElement = new Templates.CommandElements.ProblemAddress(); break; 
                    
                    default: oElement = new UnknownElement(); break;
				}

				oElement.m_strName = matched.Groups["Element"].Value;
                oElement.m_oBelogsTo = oBelongsTo;
				// Captures of Name and Value line up by index. Hashtable.Add throws on a repeated
				// parameter name, so a duplicate fails the whole build.
				for (int i = matched.Groups["Name"].Captures.Count - 1; i >=0; i--)
				{
					oElement.m_oValues.Add(
						matched.Groups["Name"].Captures[i].Value,
						Unescape.Replace(matched.Groups["Value"].Captures[i].Value, "$1")
						);
				}

                // The encoder parameter is case-insensitive. Anything other than html or text,
                // including no parameter, means Default.
                switch (oElement["encoder"] == null ? "" : oElement["encoder"].ToLower())
                {
                    case "html": oElement.m_eEncoder = Encoders.HTML; break;
                    case "text": oElement.m_eEncoder = Encoders.Text; break;
                    default: oElement.m_eEncoder = Encoders.Default; break;
                }

                // Init runs last, after the name, template, parameters and encoder are set.
                oElement.Init();
				return oElement;
			}
			return null;
		}

        private enum Encoders { Default, HTML, Text };
        /// <summary>
        /// BuildElement always overwrites this initial HTML value.
        /// </summary>
        private Encoders m_eEncoder = Encoders.HTML;

        /// <summary>
        /// Default defers to the context and is true only when the context's HTML entry equals
        /// html.
        /// </summary>
        public bool HTMLEncoder (Hashtable oContext)
        {
            switch (m_eEncoder)
            {
                case Encoders.HTML: return true;
                case Encoders.Text: return false;
                default: return ((string)oContext["HTML"]).Equals("html");
            }
        }

		/// <summary>
		/// Any exception, such as a missing HTML entry in Default mode, returns the string
		/// unencoded.
		/// </summary>
		protected string Transform (string strMessage, Hashtable oContext)
		{
			try
			{
				switch (m_eEncoder)
				{
					case Encoders.HTML: return System.Web.HttpUtility.HtmlEncode(strMessage);
					case Encoders.Text: return strMessage;
					default: return ((string)oContext["HTML"]).Equals("html") ? System.Web.HttpUtility.HtmlEncode(strMessage) : strMessage;
				}
			}
			catch{ return strMessage; }
		}
        
        internal virtual void Init() { }
		
		public abstract void Process (Hashtable oContext, StringBuilder oOutput);

        /// <summary>
        /// With bResendCode, the member for the context's RecipientEmail (found or created) builds
        /// a code from the command, and it is appended as {auth:code}. Any failure just leaves the
        /// command without it. The whole command is then URL-encoded for the body.
        /// </summary>
        protected internal void MailToOutput(Hashtable oContext, StringBuilder oOutput, string strEmail, string strCommand, bool bResendCode)
        {
            if (bResendCode)
            {
                try { strCommand += "{auth:" + Member.FindOrCreateByEmail(new EmailAddressTuple("",oContext["RecipientEmail"] as string)).BuildAuthenticationCode(strCommand) + "}"; }
                catch { }
            }
            
            strCommand = System.Web.HttpUtility.UrlEncode(strCommand);

            // HTML output is an anchor: its href has quotes in the address replaced by %22, and
            // its text is the address. Plain output is the address, subject and body without the
            // mailto: scheme.
            if (HTMLEncoder(oContext))
            {
                oOutput.Append("<a href=\"mailto:");
                oOutput.Append(strEmail.Replace("\"", "%22"));               // mailto://<>?subject=Command&body="
                oOutput.Append("?subject=Command&body=");
                oOutput.Append(strCommand);
                oOutput.Append("\">");
                oOutput.Append(strEmail);
                oOutput.Append("</a>");
            }
            else
            {
                oOutput.Append(strEmail);
                oOutput.Append("?subject=Command&body=");
                oOutput.Append(strCommand);
            }
        }
	}
}
