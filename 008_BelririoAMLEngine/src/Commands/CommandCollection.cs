/*
 * Finds brace-delimited commands such as {subscribe:a,b} in the first body part of a mail. It
 * checks an optional {auth:...} code and the S/MIME signature, then turns each match into a
 * Command that shares the same proven methods and target member. IsCommand is a quick test of
 * whether a message begins with a command; Parse does the full work. The collection can also
 * rebuild the command text and append an auth code for a member, in the form Parse later checks.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace Belririo.AML.Engine.Commands
{
    public class CommandCollection : ArrayList, ICollection, IEnumerable
    {
        /// <summary>
        /// Loose test: a command name, a colon, and any text without braces up to the closing
        /// brace.
        /// </summary>
        const string COMMAND_TESTER = @"\{(?<Command>[a-zA-Z]+)\:[^\}\{]*\}";
        /// <summary>
        /// A parameter is any run of characters other than }, comma and backslash, or the escaped
        /// pairs \}, \\ and \,; escapes stay in the captured text.
        /// </summary>
        const string PARAMETER_PARSER = @"(?<Parameter>([^\},\\]|\\\}|\\\\|\\,)*)";
        /// <summary>
        /// Repeating the Parameter group collects one capture per parameter, so {subscribe:a@x,b@y}
        /// yields Command subscribe with captures a@x and b@y.
        /// </summary>
        const string COMMAND_PARSER = @"\{(?<Command>[a-zA-Z]+)\:("
+ PARAMETER_PARSER + ",)*" + PARAMETER_PARSER + @"\}";

        static Regex CommandParser = new Regex(COMMAND_PARSER, RegexOptions.Compiled);
        static Regex ParameterParser = new Regex(PARAMETER_PARSER, RegexOptions.Compiled);
        static Regex CommandTester = new Regex(COMMAND_TESTER, RegexOptions.Compiled);
        /// <summary>
        /// Each match is the text up to and including one &lt;br&gt; tag, used to count HTML lines.
        /// </summary>
        static Regex LineCounter = new Regex(@"((?<Line>.*?)<\s*br\s*>)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// The command brace must begin within the first three lines: up to two CRLF-ended lines,
        /// then the line that holds it.
        /// </summary>
        static Regex Command2LineTester = new Regex(@"^(.*\r\n){0,2}[^\r]*\{(?<Command>[a-zA-Z]+)\:[^\}\{]*\}", RegexOptions.Compiled);

        public CommandCollection()
        {
        }
        public CommandCollection(params Command[] aCommands)
        {
            // Binds to the array overload, so null entries are skipped.
            Add(aCommands);
        }

        public static CommandCollection Parse(Message oMessage, List[] aLists)
        {
            Belririo.SecureMail.Tree.Attachment oMessageBody = ((MessageSource.GetSourceFor(oMessage)) as EmailSource).Mail.GetAttachments()[0];
            string strMessageBody = oMessageBody.GetBodyInString();

            MatchCollection oMatches = CommandParser.Matches(strMessageBody);
            // Both scans run over the same text, and the strict matches are compared one by one
            // with the loose ones.
            MatchCollection oOriginMatches = CommandTester.Matches(strMessageBody);

            AuthenticationMethod eMethod = AuthenticationMethod.None;
            if (oMessage.Sender != null)
                eMethod = AuthenticationMethod.EmailAddress;

            StringBuilder oCheckedText = new StringBuilder();
            string strIdCode = "";
            Member oTarget = null;

            for (int i = 0; i < oMatches.Count; i++)
            {
                // A differing pair means the strict parser skipped a command or read it
                // differently; for example, a lone backslash in {x:a\b} fits the loose pattern but
                // not the strict one. The whole message is then refused with an empty collection.
                if ((i < oOriginMatches.Count) && !oOriginMatches[i].Value.Equals(oMatches[i].Value))
                {
Transmitter.NewReport(Transmitter.ReportType.InvalidCommandFormat, oMessage.Sender.MainEmailAddress,
oMessage, aLists, oMatches[i].Value);
                    return new CommandCollection();
                }

                // The first parameter of the last auth command becomes the code, and auth text is
                // left out of the checked text.
                if (oMatches[i].Groups["Command"].Value.ToLower().Equals("auth"))
                    strIdCode = oMatches[i].Groups["Parameter"].Captures[0].Value;
                else if (oMatches[i].Groups["Command"].Value.ToLower().Equals("confirm"))
                {
                    try
                    {
                        // A non-numeric ID, or any failure looking up the member, refuses the
                        // message.
                        int nID = int.Parse(oMatches[i].Groups["Parameter"].Captures[0].Value);
                        oTarget = Member.GetMember(nID);
                    }
                    catch
                    {
Transmitter.NewReport(Transmitter.ReportType.InvalidMemberToConfirm, oMessage.Sender.MainEmailAddress,
oMatches[i].Value);
                        return new CommandCollection();
                    }
                    oCheckedText.Append(oMatches[i].Value);
                }
                else
                    oCheckedText.Append(oMatches[i].Value);
            }

            // The code is checked against all non-auth command text in order, which is the same
            // text ToString(Member) signs. A reply that sends the commands back unchanged, plus
            // that code, therefore passes.
            if (!Tools.IsEmpty(strIdCode))
            {
                if (!oMessage.Sender.CheckAuthenticity(oCheckedText.ToString(), strIdCode))
                {
Transmitter.NewReport(Transmitter.ReportType.AuthenticationByResentCodeFailed, oMessage.Sender.MainEmailAddress,
oMessage, aLists, oCheckedText.ToString());
                    return new CommandCollection();
                }
                // Methods combine as flags: a valid code adds ResentCode to EmailAddress, and a
                // good signature adds SMIMESignature.
                eMethod |= AuthenticationMethod.ResentCode;
            }

            if (oMessage.SMIMESignatureState == Belririo.SecureMail.StateOfSignature.OK)
                eMethod |= AuthenticationMethod.SMIMESignature;

            // Without a confirm command, commands act for the sender.
            if (oTarget == null)
                oTarget = oMessage.Sender;

            CommandCollection oCommands = new CommandCollection();
            for (int i = 0; i < oMatches.Count; i++)
            {
                // Names match in any case. Each pass adds exactly one command, so oCommands[i]
                // below is the one just added.
                switch (oMatches[i].Groups["Command"].Value.ToLower())
                {
                    case "subscribe":
                        oCommands.Add(new Subscribe()); break;
                    case "unsubscribe":
                        oCommands.Add(new Unsubscribe()); break;
                    case "confirm":
                        oCommands.Add(new Confirm()); break;
                    case "changemode":
                        oCommands.Add(new ChangeMode()); break;
                    case "approve":
                        oCommands.Add(new Approve()); break;
                    case "disapprove":
                        oCommands.Add(new Disapprove()); break;
                    case "password":
                        oCommands.Add(new Password()); break;
                    case "auth":
                        oCommands.Add(new Authentication()); break;
                    case "unsubscribeall":
                        oCommands.Add(new UnsubscribeAll()); break;
                    case "getmessage":
                        oCommands.Add(new GetMessage()); break;
                    case "info":
                        oCommands.Add(new Info()); break;
                    case "testemailtemplate":
                        oCommands.Add(new TestEmailTemplate()); break;
                    case "resendemail":
                        oCommands.Add(new ResendEmail()); break;
                    case "noop":
                        oCommands.Add(new NoOp()); break;
                    default:
Transmitter.NewReport(Transmitter.ReportType.UnknownCommand, oMessage.Sender.MainEmailAddress,
oMessage, aLists, oMatches[i].Value);
                        // An unknown name returns null, unlike the empty collection returned for
                        // other refusals.
                        return null;
                }
                oCommands[i].Init(oMatches[i], oMessage, aLists, eMethod, oTarget);
            }

            return oCommands;
        }

        public static bool IsCommand(Message oMessage)
        {
            try
            {
                Belririo.SecureMail.Tree.Attachment oMessageBody = ((MessageSource.GetSourceFor(oMessage)) as EmailSource).Mail.GetAttachments()[0];
                // Only an inline text part can hold commands.
                if ((!oMessageBody.Inline) || (!oMessageBody.ContentType.ToLower().StartsWith("text")))
                    return false;

                string strMessageBody = oMessageBody.GetBodyInString();

                // For HTML, only the first three <br>-ended segments are searched; text after the
                // last <br> does not form a segment.
                if (oMessageBody.ContentType.ToLower().EndsWith("html"))
                {
                    int nLineCounter = 0;
                    MatchCollection oMatches = LineCounter.Matches(strMessageBody);
                    foreach (Match oMatch in oMatches)
                    {
                        if (nLineCounter++ > 2)
                            return false;
                        if (CommandTester.Match(oMatch.Value).Success)
                            return true;
                    }
                    return false;
                }
                else
                    return Command2LineTester.Match(strMessageBody).Success;
            }
            catch
            {
                // Any failure reading the message, such as a source that is not an EmailSource,
                // counts as not a command.
                return false;
            }
        }

        public override int Add(object value)
        {
            // Null is dropped and reports 0, while any other non-Command object fails the cast.
            if (value == null)
                return 0;
            return Add((Command)value);
        }

        public int Add(Command value)
        {
            if (value == null)
                return 0;
            // Returns the index given by ArrayList.Add.
            return base.Add(value);
        }

        public int Add(CommandCollection oSubCollection)
        {
            int nCounter = 0;
            foreach (Command oCommand in oSubCollection)
                nCounter += Add(oCommand);
            return nCounter;
        }

        public int Add(Command[] aSubCollection)
        {
            int nCounter = 0;
            foreach (Command oCommand in aSubCollection)
                nCounter += Add(oCommand);
            return nCounter;
        }

        public new Command this[int Index]
        {
            get { return base[Index] as Command; }
            set { base[Index] = value; }
        }

        public override string ToString()
        {
            StringBuilder oStringWrite = new StringBuilder(this.Count);
            // Concatenates each command's matched source text with nothing between them.
            foreach(Command oItem in this)
                oStringWrite.Append(oItem.ToString());
            return oStringWrite.ToString();
        }
        public string ToString(Member oMember)
        {
            string strText = ToString();
            // Appends an auth command whose code the member builds over that text, matching the
            // check in Parse.
            return strText + @"{auth:" + oMember.BuildAuthenticationCode(strText) + "}";
        }
    }
}
