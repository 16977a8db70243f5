// IAuthorizable.cs imports this namespace; none of its types are used in this part.
namespace Belririo.Collections.Mover
{
}
