/*
 * Sends the sender a copy of a stored message by ID, provided the message sits in a named list
 * that is public, or that the effective member subscribes to with strong enough authentication.
 * Validate and DoIt apply the same per-list tests, and DoIt sends from the first list that passes
 * them.
 */
namespace Belririo.AML.Engine.Commands
{
    public class GetMessage : Command
    {
        internal GetMessage()
        {
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;
            Message oMail = null;
            try
            {
                // A non-numeric ID throws here and is reported as no right to the message.
                oMail = Message.GetMessage(int.Parse(Parameters[0]));
            }
            catch
            {
Transmitter.NewReport(Transmitter.ReportType.SenderHasNoRightToGetMessage, Sender.MainEmailAddress,
this);
                return false;
            }

            bool bResult = false;
            for (int i = 0; i < Lists.Length; i++)
            {
                ListWaybill oWaybill = ListWaybill.GetWaybill(oMail.ID, Lists[i].ID);
                // The else below pairs with the innermost if, so a demand is raised only when a
                // non-public list holds the message, the member subscribes to it, and its author
                // authentication exceeds what was proven.
                if (oWaybill != null)
                    if (Lists[i].Public || EffectiveMember.GetSubsriptionSettings(Lists[i]) != null)
                        if (Lists[i].Public || (Lists[i].AuthorAuthentication <= Authenticated))
                        {
                            bResult = true;
                            break;
                        }
                        else if (Lists[i].AuthorAuthentication > eRequiredMethod)
                            eRequiredMethod = Lists[i].AuthorAuthentication;
            }
            // False with no demand is a refusal with a report; false with a demand tells the
            // caller which stronger method is needed.
            if (!bResult && (eRequiredMethod == AuthenticationMethod.None))
            {
Transmitter.NewReport(Transmitter.ReportType.SenderHasNoRightToGetMessage, Sender.MainEmailAddress,
this);
                return false;
            }

            return bResult;
        }

        internal override void DoIt()
        {
            Message oMail = Message.GetMessage(int.Parse(Parameters[0]));

            for (int i = 0; i < Lists.Length; i++)
            {
                ListWaybill oWaybill = ListWaybill.GetWaybill(oMail.ID, Lists[i].ID);
                if (oWaybill != null)
                    if (Lists[i].Public || EffectiveMember.GetSubsriptionSettings(Lists[i]) != null)
                        if (Lists[i].Public || (Lists[i].AuthorAuthentication <= Authenticated))
                        {
Transmitter.NewReport(Transmitter.ReportType.SendRequiredMessage, Sender.MainEmailAddress,
this, oMail, Lists[i]);
                            return;
                        }
            }
        }
    }
}
