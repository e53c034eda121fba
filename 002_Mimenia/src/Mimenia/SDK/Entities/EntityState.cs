namespace Mimenia.SDK.Entities
{
	public enum EntityState : byte
	{
		// Must stay 0: EntityBase does not save Idle and reads a missing state as 0.
		Idle = 0,
		Enabled,
		// A value of its own beside Idle: EntityClicker tests for both.
		IDLE,
		PRODUCE,
		BROKEN,
		REPAIRABLE,
		SAVED
	}
}
