/*
 * Installs the Android API binding when this component wakes.
 */
using UnityEngine;

namespace TapjoyUnity.Internal
{
	public sealed class TapjoyUnityInit : MonoBehaviour
	{
		public TapjoyUnityInit()
		{
		}

		private void Awake()
		{
			ApiBindingAndroid.Install();
		}
	}
}
