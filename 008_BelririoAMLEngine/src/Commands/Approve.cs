/*
 * Handles an approve command in one of two ways: a moderator releases held messages by ID in every
 * list the command names, or the author of a message approves their own message by its ID.
 * Validate works out which case applies, stores it in m_bSelf and checks rights. DoIt reads that
 * flag, so Validate must run first.
 */
using System;
using System.Collections;

namespace Belririo.AML.Engine.Commands
{
    public class Approve : Command
    {
        /// <summary>
        /// True when the first parameter is the ID of a message whose sender is this command's
        /// sender. It is set in Validate and read in DoIt.
        /// </summary>
        bool m_bSelf = false;
        internal Approve() {}

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            int nFirstID;
            // A first parameter that is not a number, or that names no message, gives null, which
            // leads to the moderator path.
            MessageWaybill oMail = int.TryParse(Parameters[0], out nFirstID) ? MessageWaybill.GetWaybill(nFirstID) : null;
            m_bSelf = oMail != null && IncomingMessage.Sender.Equals(oMail.Message.Sender);
            eRequiredMethod = AuthenticationMethod.None;

            if (!m_bSelf)
            {
                for (int i = 0; i < Lists.Length; i++)
                {
                    // The demand becomes the strongest moderation authentication among the lists
                    // checked so far, with the enum values compared as ordered values.
                    if (Lists[i].ModerationAuthenticationRequired > eRequiredMethod)
                        eRequiredMethod = Lists[i].ModerationAuthenticationRequired;

                    if (Positions[i] < ListMembersHierarchy.Moderator)
                    {
Transmitter.NewReport(Transmitter.ReportType.WeakListPositionForCommand, Sender.MainEmailAddress,
this, Lists[i], Positions[i]);
                        // Reset so this false return carries no authentication demand, which keeps
                        // a refusal apart from the final false that means the sender proved too
                        // little.
                        eRequiredMethod = AuthenticationMethod.None;
                        return false;
                    }

                    // Every parameter must be an integer naming a message held in this list, and
                    // one bad ID refuses the whole command.
                    for (int j = 0; j < Parameters.Length; j++)
                    {
                        int nID = 0;
                        try
                        {
                            nID = int.Parse(Parameters[j]);
                        }
                        catch
                        {
Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress,
this, Parameters[j]);
                            eRequiredMethod = AuthenticationMethod.None;
                            return false;
                        }
                        if (ListWaybill.GetWaybill(nID, Lists[i].ID) == null)
                        {
Transmitter.NewReport(Transmitter.ReportType.MessageNotFoundInList, Sender.MainEmailAddress,
this, Lists[i], nID);
                            eRequiredMethod = AuthenticationMethod.None;
                            return false;
                        }
                    }
                }
            }
            else
                foreach (List oList in oMail.GetLists())
                    if (oList.AuthorAuthentication > eRequiredMethod)
                        eRequiredMethod = oList.AuthorAuthentication;

            // In the self case the demand is the strongest author authentication among the
            // message's lists; in either case the command passes only if the sender's proven
            // methods reach it.
            return (eRequiredMethod <= Authenticated);
        }
        internal override void DoIt()
        {
            if (!m_bSelf)
            {
                ArrayList failedMessages = new ArrayList();

                for (int i = 0; i < Lists.Length; i++)
                    for (int j = 0; j < Parameters.Length; j++)
                    {
                        ListWaybill oMail;
                        // int.Parse cannot fail here because Validate already parsed every
                        // parameter; a false from Approve(true) puts the waybill in the failure
                        // list, so one report covers every refused message.
                        if (!(oMail = ListWaybill.GetWaybill(int.Parse(Parameters[j]), Lists[i].ID)).Approve(true))
                            failedMessages.Add(oMail);
                    }

                if (failedMessages.Count > 0)
Transmitter.NewReport(Transmitter.ReportType.CallingApproveOnDisapproved, Sender.MainEmailAddress,
this, failedMessages);
            }
            else
            {
                MessageWaybill oMail = MessageWaybill.GetWaybill(int.Parse(Parameters[0]));
                // The methods the author proved with this command are applied to the held message,
                // which is then validated again against its lists and queued only if that passes.
                oMail.Message.PowerAuthenticationMethods(Authenticated);

                if (oMail.Validate(new ArrayList(oMail.GetLists())))
                    oMail.AttachToQueue();
            }
        }
    }
}
