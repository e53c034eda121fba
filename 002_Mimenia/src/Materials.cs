/*
 * Constructor stores the instance statically; Get indexes its material list by the MaterialType's
 * byte value.
 */
using UnityEngine;
using Mimenia.SDK.Extensions;

public class Materials:MonoBehaviour
{
	private static Materials instance;
	public Materials(){instance = this;}

	[SerializeField]Material[] list = new Material[0];

#region Static interface
	public static Material Get(MaterialType _type){return instance.list.Get((byte)_type);}
}
#endregion
