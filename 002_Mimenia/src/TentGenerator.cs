using Mimenia.SDK.Entities;
using UnityEngine;

// The tent of a pet that can be tamed, a part of the pet's view: its ribbon shows once the pet is
// tamed, set by EntityPet when the taming job finishes and from the saved state when the view is
// made.
public class TentGenerator : MonoBehaviour, IEntityView
{
	[SerializeField]
	private GameObject ribbon;

	private bool ribbonVisible;

	public bool RibbonVisible
	{
		get { return ribbonVisible; }
		set
		{
			ribbonVisible = value;
			if (ribbon != null)
				ribbon.SetActive(value);
		}
	}

	#region IEntityView implementation

	public void Init(EntityBase _base, EntityData _data)
	{
		var repairable = _base as EntityRepairable;
		RibbonVisible = repairable != null && repairable.IsRepaired;
	}

	#endregion
}
