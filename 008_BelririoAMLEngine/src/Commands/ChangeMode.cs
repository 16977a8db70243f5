/*
 * Changes how the effective member receives mail from each named list, choosing one of four modes
 * given as the single parameter. Validate checks the mode and the sender's rights on every list.
 * DoIt applies the mode, or only sends a report for lists that need approval.
 */
using System;

namespace Belririo.AML.Engine.Commands
{
    public class ChangeMode : Command
    {
        internal ChangeMode()
        {
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;

            try
            {
                // Parsing first makes an empty or unknown mode throw into the catch; for example,
                // {changemode:digest,direct} parses digest but then fails the one-parameter test.
                ParseParameter(Parameters[0]);
                if (!HasParameters || Parameters.Length != 1)
                    throw new Exception();
            }
            catch
            {
Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress,
this, Parameters[0]);
                return false;
            }

            for (int i = 0; i < Lists.Length; i++)
            {
                // A Supervisor setting needs at least Supervisor position and a Moderators setting
                // at least Moderator; these are the sender's positions, not the effective
                // member's.
                if ((Lists[i].AllowToChangeSubscription == List.AllowToCommand.Supervisor && Positions[i] < ListMembersHierarchy.Supervisor) ||
                    (Lists[i].AllowToChangeSubscription == List.AllowToCommand.Moderators && Positions[i] < ListMembersHierarchy.Moderator))
                {
Transmitter.NewReport(Transmitter.ReportType.WeakListPositionForCommand, Sender.MainEmailAddress,
this, Lists[i]);
                    return false;
                }

                // The effective member must already be subscribed, since DoIt writes into these
                // settings.
                if (EffectiveMember.GetSubsriptionSettings(Lists[i]) == null)
                {
Transmitter.NewReport(Transmitter.ReportType.MemberIsNotSubscribed, Sender.MainEmailAddress,
this, Lists[i]);
                    return false;
                }
            }

            return true;
        }

        internal override void DoIt()
        {
            SubscribeMethod eMethod = ParseParameter(Parameters[0]);
            for (int i = 0; i < Lists.Length; i++)
            {
                // Lists that need approval get a report instead of the change.
                if (Lists[i].AllowToChangeSubscription == List.AllowToCommand.WithApproval)
                {
Transmitter.NewReport(Transmitter.ReportType.ChangeModeApproving, Sender.MainEmailAddress,
this, Lists[i]);
                }
                else
                    EffectiveMember.GetSubsriptionSettings(Lists[i]).SubscriptionMethod = eMethod;
            }
        }

        private SubscribeMethod ParseParameter(string strParam)
        {
            // Matching ignores case, so "Digest" and "DIGEST" both give Digest.
            switch (strParam.ToLower())
            {
                case "adaptive": return SubscribeMethod.Adaptive;
                case "digest": return SubscribeMethod.Digest;
                case "direct": return SubscribeMethod.Direct;
                case "nomails": return SubscribeMethod.NoMails;
                default: throw new Exception();
            }
        }
    }
}
