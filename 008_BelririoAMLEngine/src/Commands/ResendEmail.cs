/*
 * Resends a grouping by its ID to the sender who was its recipient. Validate loads the grouping
 * into m_oGrouping and DoIt uses it, so DoIt only works after a successful Validate.
 */
using System;

namespace Belririo.AML.Engine.Commands
{
    public class ResendEmail : Command
    {
        Grouping m_oGrouping = null;

        internal ResendEmail()
        {}

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;
            // Too weak authentication returns false with the needed method and no report.
            if (Authenticated < List.GetDefaultList().ChangeSubscriptionAuthorizationRequired)
            {
                eRequiredMethod = List.GetDefaultList().ChangeSubscriptionAuthorizationRequired;
                return false;
            }

            if (Parameters.Length != 1) 
            {
Transmitter.NewReport(Transmitter.ReportType.InvalidParameter, Sender.MainEmailAddress,
this);
                return false;
            }

            try
            {
                // A non-numeric ID, or any failure loading the grouping, is reported as a wrong or
                // expired group.
                m_oGrouping = Grouping.GetGrouping(int.Parse(Parameters[0]));
            }
            catch
            {
Transmitter.NewReport(Transmitter.ReportType.ResendEmailWrongGroupOrGroupingIsExpired, Sender.MainEmailAddress,
this);
                return false;
            }

            // Compared with the sender, not with the effective member.
            if (!m_oGrouping.Recipient.Equals(Sender))
            {
Transmitter.NewReport(Transmitter.ReportType.ResendEmailWrongGroupOrGroupingIsExpired, Sender.MainEmailAddress,
this);
                return false;
            }

            return true;
        }

        internal override void DoIt()
        {
            m_oGrouping.Resent();
        }
    }
}
