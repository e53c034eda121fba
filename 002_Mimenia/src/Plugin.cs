/*
 * Destroys its GameObject on Awake unless the serialized platform bitmask shares at least one set
 * bit with the bundle's platform.
 */
using UnityEngine;
using Mimenia.SDK.Config;

public class Plugin : MonoBehaviour
{
	[SerializeField, BitMask(typeof(Mimenia.SDK.Config.PlatformTypes))]
	private PlatformTypes platforms;

	private void Awake()
	{
		var platformsInt = (int)platforms;
		var bundle       = (int)BundleManager.platform;

		bool matched 	 = (platformsInt & bundle) > 0;

		if (!matched)
			Object.Destroy(gameObject);
	}
}
