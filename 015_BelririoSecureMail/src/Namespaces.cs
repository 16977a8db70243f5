// The engine's List.cs and Templates/Element.cs import these two namespaces but use none of their
// types; another assembly sees a namespace only through a type declared in it.
namespace Belririo.SecureMail.Engine
{
	internal sealed class NamespaceMarker { }
}

namespace Belririo.SecureMail.Mime
{
	internal sealed class NamespaceMarker { }
}
