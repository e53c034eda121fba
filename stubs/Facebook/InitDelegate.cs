// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the game names only its InitDelegate, the callback of a
// finished FB.Init; sign-in itself goes through the game's own SocialManager.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
