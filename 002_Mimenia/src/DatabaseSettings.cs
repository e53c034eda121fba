using UnityEngine;

[System.Serializable]
public class DatabaseSettings : ScriptableObject
{
	public string[]sheetTitles {	
		get{ return new string[]{
			#if UNITY_EDITOR || UNITY_ANDROID

				"Entities"
				#endif
			};
		}
		set{
					
		}}
}
