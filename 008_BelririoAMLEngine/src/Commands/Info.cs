/*
 * Sends the effective member's details to the sender's main address. Validate demands at least
 * ResentCode and returns false without a report when less is proven.
 */
namespace Belririo.AML.Engine.Commands
{
    public class Info : Command
    {
        internal Info()
        {}

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.ResentCode;
            if (Authenticated < eRequiredMethod)
                return false;

            return true;
        }

        internal override void DoIt()
        {
Transmitter.NewReport(Transmitter.ReportType.SendMemberInfo, Sender.MainEmailAddress,
EffectiveMember);
        }
    }
}
