using UnityEngine;

// The part of a pet's view that tells the taming window (through IPet) the pet's picture and name.
public class PetInfo : MonoBehaviour, IPet
{
	[SerializeField]
	private Sprite image;

	[SerializeField]
	private string petName;

	public Sprite Image
	{
		get { return image; }
	}

	public string Name
	{
		get { return petName; }
	}
}
