using UnityEngine;

// A pet's view part that tells the taming window what the pet looks like and what it is called.
public interface IPet
{
	Sprite Image { get; }

	string Name { get; }
}
