using Mimenia.SDK;
using Mimenia.SDK.Entities;

// Asks before a building dropped on the storage button is packed: OK takes it off the map into
// the storage (which may ask for a larger storage first), closing keeps it where it is.
public class UIMoveBuildingsInStorage : UIEntityConfirmWindow<UIMoveBuildingsInStorage>
{
	protected override void Confirm(EntityBase _entity)
	{
		Player.Current.Entities.AddEntityInStorage(_entity);
	}
}
