// Stand-in for ClockStone Audio Toolkit's AudioItem: a named sound of a category (its clips are not in the project).
using System;

[Serializable]
public class AudioItem
{
	public string Name;
}
