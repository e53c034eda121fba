// Stand-in for the Mkingdom library: the game only imports Mkingdom.Quests (Map.cs) and uses nothing of it, so this
// empty type keeps the namespace.
namespace Mkingdom.Quests
{
	public static class QuestsImport
	{
	}
}
