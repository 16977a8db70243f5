/*
 * Lets a list administrator have a test grouping of messages mailed to the engine's admin member
 * in one of three delivery modes. Validate checks the single list, the sender's rank and the
 * authentication, then parses the mode and any message IDs into the fields. DoIt reads those
 * fields, so Validate must run first. With message IDs, DoIt rebuilds the grouping from them
 * before sending it; without them, it sends whatever the fixed grouping for the mode already
 * holds.
 */
using System;
using Belririo.AML.Engine.Templates;
namespace Belririo.AML.Engine.Commands
{
    public class TestEmailTemplate : Command
    {
        /// <summary>
        /// Set only when message IDs follow the mode word; it tells DoIt to rebuild the grouping
        /// rather than just send it.
        /// </summary>
        private bool m_bUpdate = false;
        private SubscribeMethod m_eMethod = SubscribeMethod.Direct;
        private Message[] m_aMessages = null;
        /// <summary>
        /// Fixed test grouping for the mode: ID -1 for direct, -2 for digest, -3 for adaptive. It
        /// is null when the lookup failed, and DoIt then creates it if it is rebuilding.
        /// </summary>
        private Grouping m_oGrouping = null;

        internal TestEmailTemplate() { }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;
            // The list count is checked first because Positions[0] and Lists[0] are read below.
            if (Lists.Length != 1)
            {
                Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress, this);
                return false;
            }
            if (Positions[0] < ListMembersHierarchy.Admin)
            {
                Transmitter.NewReport(Transmitter.ReportType.TemplateTestingForbidden, Sender.MainEmailAddress, this, Lists[0]);
                return false;
            }

            // Authentication levels compare by enum order, so anything below ResentCode asks the
            // caller for that method without sending a report.
            if (AuthenticationMethod.ResentCode > Authenticated)
            {
                eRequiredMethod = AuthenticationMethod.ResentCode;
                return false;
            }

            if (HasParameters)
            {
                try
                {
                    // The mode word is case-insensitive, and an unknown word rejects the command.
                    switch (Parameters[0].ToLower())
                    {
                        case "direct":
                            m_eMethod = SubscribeMethod.Direct;
                            m_oGrouping = Grouping.GetGrouping(-1);
                            // Direct accepts at most one message ID: 'direct 12' passes, while
                            // 'direct 12 15' has three parameters and is rejected.
                            if (Parameters.Length > 2)
                            {
                                Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress, this);
                                return false;
                            }
                            break;
                        case "digest":
                            m_eMethod = SubscribeMethod.Digest;
                            m_oGrouping = Grouping.GetGrouping(-2);
                            break;
                        case "adaptive":
                            m_eMethod = SubscribeMethod.Adaptive;
                            m_oGrouping = Grouping.GetGrouping(-3);
                            break;
                        default:
                            Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress, this);
                            return false;
                    }
                }
                catch { m_oGrouping = null; }


                // A failed grouping lookup above only leaves the grouping null; that case is
                // judged at the end together with m_bUpdate.
                try
                {
                    if (Parameters.Length > 1)
                    {
                        m_bUpdate = true;
                        m_aMessages = new Message[Parameters.Length - 1];
                        // Each ID after the mode is parsed and loaded. A bad number or a failed
                        // lookup lands in the catch and rejects the command. Example: 'digest 12
                        // 15' yields two messages, 12 and 15.
                        for (int i = 0; i < m_aMessages.Length; i++) m_aMessages[i] = Message.GetMessage(Int32.Parse(Parameters[i + 1]));
                    }
                }
                catch (Exception)
                {
                    Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress, this);
                    return false;
                }
            }
            else
                try { m_oGrouping = Grouping.GetGrouping(-1); }
                catch { m_oGrouping = null; }

            // Without a grouping there is nothing to send unless messages were given, because DoIt
            // can create the grouping in that case.
            if (m_oGrouping == null && !m_bUpdate)
            {
                Transmitter.NewReport(Transmitter.ReportType.GroupingForTestingNotExists, Sender.MainEmailAddress, this);
                return false;
            }
            return true;
        }

        internal override void DoIt()
        {
            if (m_bUpdate) // reset && change
            {
                // Recreates the grouping with the same fixed negative ID that Validate tried to
                // look up.
                if (m_oGrouping == null)
                {
                    switch (m_eMethod)
                    {
                        case SubscribeMethod.Direct:
                            m_oGrouping = new Grouping(-1L);
                            break;
                        case SubscribeMethod.Digest:
                            m_oGrouping = new Grouping(-2L);
                            break;
                        case SubscribeMethod.Adaptive:
                            m_oGrouping = new Grouping(-3L);
                            break;
                        default:
                            Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress, this);
                            return;
                    }
                }
                m_oGrouping.SetState(Grouping.State.Done);
                // Existing waybills are removed first, so the grouping ends up holding only the
                // requested messages.
                foreach (MemberWaybill waybill in m_oGrouping.GetWaybills()) waybill.Delete();
                foreach (Message msg in m_aMessages)
                    try
                    {
                        // Each waybill ties the list, the message and the admin member to the
                        // mode, and is attached to the grouping.
                        new MemberWaybill(Lists[0].ID, msg.ID, AML.Instance.Admin.ID, m_eMethod, false).SetGrouping(m_oGrouping.ID);
                    }
                    catch (UniqueException)
                    {
                        // A UniqueException means a waybill for this admin and message already
                        // exists. It is looked up (keyed by the list only in digest mode,
                        // otherwise by list 0), deleted and recreated. Any failure here skips just
                        // that message.
                        try
                        {
                            MemberWaybill mb = MemberWaybill.GetWaybill(AML.Instance.Admin.ID, m_eMethod == SubscribeMethod.Digest ? Lists[0].ID : 0, msg.ID);
                            mb.Delete();
                            new MemberWaybill(Lists[0].ID, msg.ID, AML.Instance.Admin.ID, m_eMethod, false).SetGrouping(m_oGrouping.ID);
                        }
                        catch { }
                    }
                // Recipient and mode are set after the waybills, so the rebuilt grouping goes to
                // the admin in the requested mode.
                m_oGrouping.SetRecipient(AML.Instance.Admin.ID);
                m_oGrouping.SetSubscibeMode(m_eMethod);
            }
            // A grouping is present here in every case: Validate rejects a null grouping unless
            // rebuilding, and rebuilding creates one.
            Transmitter.SendMessages(m_oGrouping, -1);
        }


    }
}
