// Stand-in for the Game.Map library: the game only imports the namespace (UITutorialInterface) and uses nothing of it,
// and which library it is cannot be told from the code, so this empty type keeps the namespace.
namespace Game.Map
{
	public static class MapImport
	{
	}
}
