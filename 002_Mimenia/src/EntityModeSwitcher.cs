/*
 * Shows one group of objects at a time. Each ModeObjects entry lists the objects for one mode, and
 * setting Mode activates that group and deactivates every other group.
 */
using System;
using UnityEngine;

public class EntityModeSwitcher : MonoBehaviour{	
	[Serializable]
	public class ObjectArray{
		public GameObject[] Objects = new GameObject[0];
		public GameObject this [int _i] {
			get {
				return Objects[_i];
			}
			set {
				Objects [_i] = value;
			}
		}
	}
	/// <summary>
	/// Объекты для разных режимов
	/// </summary>
	[SerializeField]
	public ObjectArray[] ModeObjects = new ObjectArray[0];
	[Candlelight.PropertyBackingField("Mode")]
	[SerializeField]
	private int mode;
	public int Mode{
		get{
			return mode;
		}
		set{
			int prev = mode;
			mode = value;
			// Refresh runs only on a real change, so setting the same mode again leaves the
			// objects as they are.
			if(prev!=value){
				Refresh();
			}

		}
	}
	public void Refresh(){
		if(Mode >= ModeObjects.Length || Mode < 0){
			Debug.LogWarning("Mode "+Mode + " is not specified.");
			return;
		}
		for(int i = ModeObjects.Length-1; i>=0; --i){
			for(int j = ModeObjects[i].Objects.Length-1; j>=0; --j){
				GameObject item = ModeObjects[i][j];
				if(item != null){
					item.SetActive(i == Mode);
				}
			}
		}
	}
}
