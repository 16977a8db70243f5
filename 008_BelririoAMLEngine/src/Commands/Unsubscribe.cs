/*
 * Removes subscriptions from mailing lists, either the sender's own or, when parameters are given,
 * those of the listed addresses. The static Validate and DoIt serve both a parsed command and
 * callers that hold only lists and a member. With a command, they take the lists, sender,
 * positions, parameters and authentication from it; without one, they compute positions themselves
 * and assume no parameters. The instance overrides forward to them with themselves as the command.
 * UnsubscribeAll reuses both and only replaces the lists with every list the member has
 * subscription settings for.
 */
using System;
using Belririo.Security.Cryptography;
using Belririo.SecureMail;

namespace Belririo.AML.Engine.Commands
{
    public class Unsubscribe : Command
    {
        internal Unsubscribe(){}
        
        /// <summary>
        /// Checks every list in order and stops at the first refusal. eRequiredMethod stays None
        /// unless the missing piece is stronger authentication.
        /// </summary>
        public static bool Validate (Unsubscribe oCommand, List[] Lists, Member oSender, AuthenticationMethod Authenticated, out AuthenticationMethod eRequiredMethod)
        {
            // Positions[i] is the sender's rank on Lists[i]; the two arrays share indexes.
            ListMembersHierarchy[] Positions;
            bool HasParameters;
            if (oCommand != null)
            {
                Lists = oCommand.Lists;
                oSender = oCommand.Sender;
                Positions = oCommand.Positions;
                HasParameters = oCommand.HasParameters;
                // With a command, its Authenticated value replaces the argument, so the value
                // passed by the instance override is not used.
                Authenticated = oCommand.Authenticated;
            }
            else
            {
                // Without a command there are no parameters, so only the sender's own leaving is
                // checked.
                HasParameters = false;
                Positions = new ListMembersHierarchy[Lists.Length];
                for (int i = 0; i < Lists.Length; i++) Positions[i] = Lists[i].GetMemberPositions(oSender);
            }

            eRequiredMethod = AuthenticationMethod.None;

            for (int i = 0; i < Lists.Length; i++)
            {
                // On lists where leaving is restricted to the supervisor, or to moderators when
                // the sender is one, members at Supervisor or higher cannot leave by e-mail.
                // Without a command object this throws instead of reporting.
                if (Lists[i].AllowToUnsubscribe == List.AllowToCommand.Supervisor || (Lists[i].AllowToUnsubscribe == List.AllowToCommand.Moderators && (Positions[i] >= ListMembersHierarchy.Moderator)))
                    if (Positions[i] >= ListMembersHierarchy.Supervisor)
                    {
                        if (oCommand == null)
                            throw new Exception("Forbidden");
                        Transmitter.NewReport(Transmitter.ReportType.UnsubscriptionForbidden, oSender.MainEmailAddress, oCommand, Lists[i]);
                        return false;
                    }

                if (HasParameters)
                {
                    // Removing other addresses needs at least Supervisor rank and an S/MIME
                    // signature.
                    if (Positions[i] < ListMembersHierarchy.Supervisor)
                    {
                        Transmitter.NewReport(Transmitter.ReportType.UnsubscribingOthersForbidden, oSender.MainEmailAddress, oCommand, Lists[i]);
                        return false;
                    }

                    if (AuthenticationMethod.SMIMESignature > Authenticated)
                    {
                        eRequiredMethod = AuthenticationMethod.SMIMESignature;
                        return false;
                    }
                }
                // Each list sets its own minimum level. Example: a list needing ResentCode with a
                // sender at None returns false with eRequiredMethod set to ResentCode.
                if (Lists[i].UnsubscriptionAuthorizationRequired  > Authenticated)
                {
                    eRequiredMethod = Lists[i].UnsubscriptionAuthorizationRequired;
                    return false;
                }
            }

            return true;
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            return Validate(this, null,null, AuthenticationMethod.ResentCode, out eRequiredMethod);
        }

        /// <summary>
        /// Acts on every list. With a command, the member removed is its EffectiveMember; without
        /// one, it is the sender.
        /// </summary>
        public static void DoIt (Unsubscribe oCommand, List[] Lists, Member oSender)
        {
            ListMembersHierarchy[] Positions;
            bool HasParameters;
            Member EffectiveMember;
            if (oCommand != null)
            {
                Lists = oCommand.Lists;
                oSender = oCommand.Sender;
                Positions = oCommand.Positions;
                HasParameters = oCommand.HasParameters;
                EffectiveMember = oCommand.EffectiveMember;
            }
            else
            {
                HasParameters = false;
                Positions = new ListMembersHierarchy[Lists.Length];
                for (int i = 0; i < Lists.Length; i++) Positions[i] = Lists[i].GetMemberPositions(oSender);
                EffectiveMember = oSender;
            }

            for (int i = 0; i < Lists.Length; i++)
            {
                // In both branches, the second argument of DropSubscription is true only when the
                // list's GoodbyeMode is Always.
                if (HasParameters)
                {
                    // HasParameters is only true with a command, so oCommand is set here. Each
                    // non-blank parameter is trimmed, found or created as a member, and dropped
                    // from this list, so every address leaves every list.
                    foreach (string email in oCommand.Parameters)
                        if (!Tools.IsEmpty(email))
                            Member.FindOrCreateByEmail(new EmailAddressTuple("", email.Trim())).DropSubscription(Lists[i], Lists[i].GoodbyeMode == List.GoodbyeModes.Always);
                }
                else
                    switch (Lists[i].AllowToUnsubscribe)
                    {
                        case List.AllowToCommand.WithApproval:
                            // Members at Moderator or higher leave at once. Anyone else only triggers
                            // approval requests to every moderator.
                            if (Positions[i] >= ListMembersHierarchy.Moderator)
                            {
                                EffectiveMember.DropSubscription(Lists[i], Lists[i].GoodbyeMode == List.GoodbyeModes.Always);
                            }
                            else
                            {
                                foreach (Member moderator in Lists[i].GetModerators())
                                    if (oCommand != null)
                                    {
                                        Transmitter.NewReport(
                                            Transmitter.ReportType.UnsubscriptionApproving,
                                            moderator.MainEmailAddress,
                                            oCommand,
                                            Lists[i]);
                                    }
                                    else
                                    {
                                        // Without a command, the report gets an array of command
                                        // text, list and sender. This is the layout ConfirmMailTo
                                        // reads when slot 0 is a string.
                                        Transmitter.NewReport(
                                            Transmitter.ReportType.UnsubscriptionApproving,
                                            moderator.MainEmailAddress,
                                            new object[3] {"{Unsubscribe:}", Lists[i], oSender});

                                    }
                            }
                            break;
                        // Anybody lets the member leave at once; any other AllowToUnsubscribe
                        // value leaves the subscription untouched here.
                        case List.AllowToCommand.Anybody:
                            EffectiveMember.DropSubscription(Lists[i], Lists[i].GoodbyeMode == List.GoodbyeModes.Always);
                            break;
                    }
            }
        }

        internal override void DoIt()
        {
            DoIt(this, null, null);
        }
        
    }

    public class UnsubscribeAll : Unsubscribe
    {
        internal UnsubscribeAll(){}

        /// <summary>
        /// Runs base.Init before reading EffectiveMember, then sets one list per subscription
        /// setting. A member with no settings gets an empty array, so Validate returns true and
        /// DoIt does nothing.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            MemberListSettings[] Settings = EffectiveMember.GetSubsriptionSettings();
            List[] Lists = new List[Settings.Length];
            for (int i= 0; i < Settings.Length; i++)
                Lists[i] = Settings[i].List;
            SetLists(Lists);
        }
    }
}
