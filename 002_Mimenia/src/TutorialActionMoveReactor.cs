// An entity that takes part when TutorialActionMove moves it: told before its unit is sent off,
// and again once the unit has stopped.
public interface TutorialActionMoveReactor
{
	void TutorialMoveBegin();

	void TutorialMoveEnd();
}
