// Stand-in for Dark Tonic's Master Audio (DarkTonic.MasterAudio): the game only imports the namespace
// (AnimationFixUtility) and uses nothing of it, so this keeps its main component, empty.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
	}
}
