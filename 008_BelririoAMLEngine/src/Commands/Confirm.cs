/*
 * Requires the sender to be at least a moderator on every named list and to meet the strongest
 * moderation authentication among them. Running it does nothing, because its effect, choosing the
 * target member, happens in CommandCollection.Parse.
 */
namespace Belririo.AML.Engine.Commands
{
    public class Confirm : Command
    {
        internal Confirm()
        {
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;
            for (int i = 0; i < Lists.Length; i++)
            {
                if (Lists[i].ModerationAuthenticationRequired > eRequiredMethod)
                    eRequiredMethod = Lists[i].ModerationAuthenticationRequired;

                if (Positions[i] < ListMembersHierarchy.Moderator)
                {
Transmitter.NewReport(Transmitter.ReportType.ConfirmationNotAllowed, Sender.MainEmailAddress,
this);
                    return false;
                }
            }

            return (eRequiredMethod <= Authenticated);
        }

        internal override void DoIt()
        {}
    }
}
