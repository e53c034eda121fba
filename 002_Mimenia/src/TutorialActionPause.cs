/*
 * Adds no behavior of its own; everything comes from TutorialAction.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionPause : TutorialAction
{
}
