/*
 * Quest generator entry keyed by quest type, holding weighted special rewards, task item ids and
 * premade quests. Changing Category frees the settings before the switch and marks the entry
 * changed after it. Duplicate copies the category, and the byte category id converts to and from
 * QuestType.
 */
using Mimenia.SDK.Quests;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GeneratorData : DatabaseEntry
{
	[SerializeField]
	private QuestType category;
	public QuestType Category
	{
		get
		{
			return category;
		}

		set
		{
			if (category == value)
				return;

			SettingsFree();
			category = value;
			SetChanged();
		}
	}

	public QuestRewardWeight[] specialRewards = new QuestRewardWeight[0];

	public List<int> taskItemIDs = new List<int>();
	public List<PremadeQuest> PremadeQuests = new List<PremadeQuest>();
	public int PremadeQuestMaxID = -1;

	#region Overrides

	/// <summary>
	/// Generator entries supply no component list.
	/// </summary>
	public override List<ScriptableObject> ComponentList()
	{
		return null;
	}

	public override DatabaseEntry Duplicate( int _id )
	{
		var newData = base.Duplicate( _id );

		((GeneratorData)newData).Category = this.Category;

		return newData;
	}

    public override string GetCategoryKey()
    {
        return Category.ToString();
    }

    public override byte GetCategoryID()
    {
        return (byte)Category;
    }

	public override void SetCategory(byte _categoryID)
	{
        this.Category = (QuestType)_categoryID;
	}

	#endregion
}
