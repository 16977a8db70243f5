/*
 * The auth command only carries the code that CommandCollection.Parse checks, so here it always
 * validates and does nothing when run.
 */
using Belririo.SecureMail.Tree;

namespace Belririo.AML.Engine.Commands
{
    public class Authentication : Command
    {
        internal Authentication()
        {
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;
            return true;
        }

        internal override void DoIt()
        {}
    }
}
