/*
 * Subscribes the sender, or with parameters the listed addresses, to each named list. The static
 * Validate and DoIt can also run with no command object, taking the lists and sender as arguments.
 * With a command, its own lists, sender, positions, parameters and authentication replace the
 * arguments. Rights are checked on the sender's positions, while the member attached without
 * parameters is the effective member.
 */
using System;

namespace Belririo.AML.Engine.Commands
{
    public class Subscribe : Command
    {
        internal Subscribe()
        {
        }

        /// <summary>
        /// Checks each list in order and stops at the first that refuses; a false return with a
        /// demand set means stronger authentication is needed.
        /// </summary>
        public static bool Validate(Subscribe oCommand, List[] Lists, Member oSender, AuthenticationMethod Authenticated, out AuthenticationMethod eRequiredMethod)
        {
            ListMembersHierarchy[] aPositions;
            bool bHasParameters;
            if (oCommand != null)
            {
                Lists = oCommand.Lists;
                oSender = oCommand.Sender;
                aPositions = oCommand.Positions;
                bHasParameters = oCommand.HasParameters;
                Authenticated = oCommand.Authenticated;
            }
            else
            {
                // Without a command there are no parameters, so the parameter branch and its
                // report, which passes oCommand, only run with a command.
                bHasParameters = false;
                aPositions = new ListMembersHierarchy[Lists.Length];
                for (int i = 0; i < Lists.Length; i++)
                    aPositions[i] = Lists[i].GetMemberPositions(oSender);
            }

            eRequiredMethod = AuthenticationMethod.None;
            for (int i = 0; i < Lists.Length; i++)
            {
                // Trace: a Supervisor list always enters, and a Moderators list enters only for
                // someone below Moderator; inside, any position below Supervisor is refused.
                if ((Lists[i].AllowToSubscribe == List.AllowToCommand.Supervisor)
                    || ((Lists[i].AllowToSubscribe == List.AllowToCommand.Moderators) && (aPositions[i] < ListMembersHierarchy.Moderator)))
                {
                    if (aPositions[i] < ListMembersHierarchy.Supervisor)
                    {
                        // Without a command, the refusal is thrown as an exception instead of
                        // reported.
                        if (oCommand == null)
                            throw new Exception("Forbidden");
Transmitter.NewReport(Transmitter.ReportType.SubscriptionForbidden, oSender.MainEmailAddress,
oCommand, Lists[i]);
                        return false;
                    }
                }

                // Subscribing other addresses needs Supervisor position and at least
                // SMIMESignature authentication.
                if (bHasParameters)
                {
                    if (aPositions[i] < ListMembersHierarchy.Supervisor)
                    {
Transmitter.NewReport(Transmitter.ReportType.SubscribingOthersForbidden, oSender.MainEmailAddress,
oCommand, Lists[i]);
                        return false;
                    }

                    if (AuthenticationMethod.SMIMESignature > Authenticated)
                    {
                        eRequiredMethod = AuthenticationMethod.SMIMESignature;
                        return false;
                    }
                }

                // Each list's own subscription authentication must also be met.
                if (Lists[i].SubscriptionAuthorizationRequired > Authenticated)
                {
                    eRequiredMethod = Lists[i].SubscriptionAuthorizationRequired;
                    return false;
                }
            }

            return true;
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            // Passing this makes the method take the lists, sender and authentication from this
            // command, so the other arguments are overwritten.
            return Validate(this, null, null, AuthenticationMethod.ResentCode, out eRequiredMethod);
        }

        public static void DoIt(Subscribe oCommand, List[] Lists, Member oSender)
        {
            ListMembersHierarchy[] aPositions;
            bool bHasParameters;
            Member oCommander;
            if (oCommand != null)
            {
                Lists = oCommand.Lists;
                oSender = oCommand.Sender;
                aPositions = oCommand.Positions;
                bHasParameters = oCommand.HasParameters;
                // The member attached is the confirm target, which may differ from the sender
                // whose positions were checked.
                oCommander = oCommand.EffectiveMember;
            }
            else
            {
                bHasParameters = false;
                aPositions = new ListMembersHierarchy[Lists.Length];
                for (int i = 0; i < Lists.Length; i++)
                    aPositions[i] = Lists[i].GetMemberPositions(oSender);
                oCommander = oSender;
            }

            for (int i = 0; i < Lists.Length; i++)
            {
                if (bHasParameters)
                {
                    // Each non-empty parameter, trimmed, is an address; a member is found or
                    // created for it and attached, with a welcome only when the list's welcome
                    // mode is Always.
                    foreach (string strEmail in oCommand.Parameters)
                        if (!Tools.IsEmpty(strEmail))
                            Member.FindOrCreateByEmail(new Belririo.SecureMail.EmailAddressTuple("", strEmail.Trim())).AttachToList(Lists[i], Lists[i].WelcomeMode == List.WelcomeModes.Always);
                }
                else
                    switch (Lists[i].AllowToSubscribe)
                    {
                        case List.AllowToCommand.WithApproval:
                            // Below Moderator, each moderator is asked to approve instead; without
                            // a command, the request carries the literal {Subscribe:} text and the
                            // sender.
                            if (aPositions[i] < ListMembersHierarchy.Moderator)
                            {
                                foreach (Member oModer in Lists[i].GetModerators())
                                {
                                    if (oCommand != null)
Transmitter.NewReport(Transmitter.ReportType.SubscriptionApproving, oModer.MainEmailAddress,
oCommand, Lists[i]);
                                    else
Transmitter.NewReport(Transmitter.ReportType.SubscriptionApproving, oModer.MainEmailAddress,
"{Subscribe:}", Lists[i], oSender);
                                }
                                break;
                            }
                            else
                            {
                                // Moderators and above join at once.
                                oCommander.AttachToList(Lists[i], Lists[i].WelcomeMode == List.WelcomeModes.Always);
                                break;
                            }

                        case List.AllowToCommand.Anybody:
                            oCommander.AttachToList(Lists[i], Lists[i].WelcomeMode == List.WelcomeModes.Always);
                            break;
                        // Supervisor and Moderators settings attach no one here.
                        default:
                            break;
                    }
            }
        }

        internal override void DoIt()
        {
            DoIt(this, null, null);
        }
    }
}
