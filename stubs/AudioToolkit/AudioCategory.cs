// Stand-in for ClockStone Audio Toolkit's AudioCategory: a named group of audio items with its volume.
using System;

[Serializable]
public class AudioCategory
{
	public string Name;
	public float Volume = 1f;
	public AudioItem[] AudioItems = new AudioItem[0];
}
