/*
 * Base for every mail command. Init fills it from one regex match with the message, the target
 * lists, the proven authentication and the member the command acts for; Validate and DoIt in each
 * subclass then read that state. Positions holds the sender's rank in each list at the same index
 * as Lists.
 */
using System.Text.RegularExpressions;

namespace Belririo.AML.Engine.Commands
{
    public abstract class Command
    {
        AuthenticationMethod m_eAuthentication = AuthenticationMethod.None;
        ListMembersHierarchy[] m_aPositions = new ListMembersHierarchy[0];
        List[] m_aList = new List[0];
        Message m_oMessage = null;
        /// <summary>
        /// Holds every Parameter capture in order. After Init it is never empty, because the
        /// command pattern always captures a final, possibly empty, parameter.
        /// </summary>
        string[] m_aParameters = null;
        bool m_bHasParameters = false;
        private string m_strSource = null;
        private Member m_oConfirmedMember = null;

        protected Command()
        {
        }
        protected virtual void Init() {}

        internal void Init(Match oMatch, Message oMessage, List[] aLists, AuthenticationMethod eMethod, Member oConfirmed)
        {
            m_eAuthentication = eMethod;
            // The message must be set before SetLists, because SetLists reads Sender from it.
            m_oMessage = oMessage;
            SetLists(aLists);
            m_oConfirmedMember = oConfirmed;

            // A lone empty capture, as in {info:}, counts as no parameters.
            if ((oMatch.Groups["Parameter"].Captures.Count == 0) ||
                ((oMatch.Groups["Parameter"].Captures.Count == 1) && Tools.IsEmpty(oMatch.Groups["Parameter"].Captures[0].Value)))
                m_bHasParameters = false;
            else
                m_bHasParameters = true;

            m_aParameters = new string[oMatch.Groups["Parameter"].Captures.Count];

            int nCounter = 0;
            foreach (Capture oCapture in oMatch.Groups["Parameter"].Captures)
            {
                m_aParameters[nCounter++] = oCapture.Value;
            }

            // The whole matched text is kept so ToString can give it back when an authentication
            // code is built or checked.
            m_strSource = oMatch.Value;
            // Subclass hook, run only after all fields are set.
            Init();
        }
        protected void SetLists(List[] aLists)
        {
            m_aList = aLists;
            m_aPositions = new ListMembersHierarchy[aLists.Length];

            for (int i = 0; i < aLists.Length; i++)
            {
m_aPositions[i] = aLists[i].GetMemberPositions(Sender);
            }
        }

        internal abstract bool Validate(out AuthenticationMethod eRequiredMethod);
        internal abstract void DoIt();

        public List[] Lists
        {
            get { return m_aList; }
        }
        public ListMembersHierarchy[] Positions
        {
            get { return m_aPositions; }
        }
        public bool HasParameters
        {
            get { return m_bHasParameters; }
        }
        public AuthenticationMethod Authenticated
        {
            get { return m_eAuthentication; }
        }
        public string[] Parameters
        {
            get { return m_aParameters; }
        }
        public Message IncomingMessage
        {
            get { return m_oMessage; }
        }
        public Member Sender
        {
            get { return m_oMessage.Sender; }
        }
        public Member EffectiveMember
        {
            // The member named by a confirm command in the same message, or the sender when there
            // is none.
            get { return m_oConfirmedMember; }
        }
        public override string ToString()
        {
            if (!Tools.IsEmpty(m_strSource))
                return m_strSource;
            return "";
        }
    }
}
