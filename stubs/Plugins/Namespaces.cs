// Stand-in for the Boo.Lang and UnityScript.Lang runtime namespaces, which the converted 001_part scripts name only in using lines.
namespace Boo.Lang
{
	internal class NamespaceHolder { }
}

namespace UnityScript.Lang
{
	internal class NamespaceHolder { }
}
