/*
 * Rejects held messages by ID in each named list, using the validation inherited from Approve. A
 * false from Approve(false) marks a message that cannot be disapproved, and all such waybills go
 * into one report.
 */
using System.Collections;

namespace Belririo.AML.Engine.Commands
{
    public class Disapprove: Approve
    {
        internal Disapprove()
        {}

        internal override void DoIt()
        {
            ArrayList failedMessages = new ArrayList();

            for (int i = 0; i < Lists.Length; i++)
                for (int j = 0; j < Parameters.Length; j++)
                {
                    ListWaybill oMail;
                    if (!(oMail = ListWaybill.GetWaybill(int.Parse(Parameters[j]), Lists[i].ID)).Approve(false))
                        failedMessages.Add(oMail);
                }

            if (failedMessages.Count > 0)
Transmitter.NewReport(Transmitter.ReportType.CallingDisapproveOnApproved, Sender.MainEmailAddress,
this, failedMessages);
        }
    }
}
