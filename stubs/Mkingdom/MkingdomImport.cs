// Stand-in for the Mkingdom library: the game only imports Mkingdom and Mkingdom.Quests (Map.cs) and uses nothing of
// them, and which library it is cannot be told from the code, so this empty type keeps the namespace.
namespace Mkingdom
{
	public static class MkingdomImport
	{
	}
}
