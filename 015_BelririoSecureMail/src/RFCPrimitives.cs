/*
 * Regex pieces and compiled patterns for header text: folded whitespace, "Name: Body" lines, and
 * encoded-word tokens split into charset, one encoding letter and data.
 */
using System.Text.RegularExpressions;

namespace Belririo.SecureMail
{
	internal class RFCPrimitives
	{
		public static readonly string CRLF  = @"\r\n";
		public static readonly string WSP   = @"\t ";
		/// <summary>
		/// Optional tabs or spaces plus CRLF, then exactly one tab or space; for example "\r\n " or
		/// a lone space matches.
		/// </summary>
		public static readonly string FWS   = @"([" + WSP + @"]*" + CRLF + ")?[" + WSP + @"]{1}";


		public static Regex UnfoldingRegex = new Regex(FWS, RegexOptions.Multiline | RegexOptions.Compiled);


		// This RegEx works...
		public static Regex NameBodyParser = new Regex(@"^(?<Name>[^: ]*)\s*:\s*(?<Body>.*)\s*(" + CRLF + @")*$", RegexOptions.Multiline | RegexOptions.Compiled);
		public static Regex RFC2047Tokens = new Regex(@"\s*=\?(?<CharSet>[^\?]*)\?(?<Encoding>.)\?(?<EncodedData>.*?)\?=\s*", RegexOptions.Multiline | RegexOptions.Compiled);
	}
}
