// Stand-in for the Stores library: the game only imports the namespace (Player.cs) and uses nothing of it, and which
// library it is cannot be told from the code, so this empty type keeps the namespace.
namespace Stores
{
	public static class StoresImport
	{
	}
}
