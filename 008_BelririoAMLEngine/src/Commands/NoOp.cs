/*
 * A command that always validates and does nothing; unlike the other commands, its constructor is
 * public.
 */
namespace Belririo.AML.Engine.Commands
{
    public class NoOp : Command
    {
        public NoOp()
        {
        }

        internal override bool Validate(out AuthenticationMethod eRequiredMethod)
        {
            eRequiredMethod = AuthenticationMethod.None;
            return true;
        }
        internal override void DoIt() {}
    }
}
