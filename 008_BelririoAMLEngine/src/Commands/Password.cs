/*
 * Replaces the effective member's password with a generated one and mails it to the sender's
 * address. Validation only needs the default list's subscription authentication to be met.
 */
namespace Belririo.AML.Engine.Commands
{
    public class Password : Command
    {
        internal Password()
        {
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = List.GetDefaultList().SubscriptionAuthorizationRequired;
            if (Authenticated < eRequiredMethod)
                return false;
            return true;
        }

        internal override void DoIt()
        {
            string strPassword = Member.GeneratePassword();

            EffectiveMember.SetPassword(strPassword);

Transmitter.NewReport(Transmitter.ReportType.SendPassword, Sender.MainEmailAddress,
EffectiveMember, strPassword);
        }
    }
}
