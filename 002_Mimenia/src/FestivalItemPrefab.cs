/*
 * A festival task cell that adds a second image copying the main icon, visible only while
 * LoadedItem is set true.
 */
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

public class FestivalItemPrefab : LoadItemPrefab
{
    [SerializeField]
    protected Image loadItemImage;

    public override bool LoadedItem { set
        {
            loadItemImage.enabled = value;
            base.LoadedItem = value;
        }
    }

    public override void Init(OtherQuestTask quest, System.Action refresh)
    {
        // Copies the sprite the main image holds before base.Init runs. The copy starts hidden.
        loadItemImage.sprite = image.sprite;
        loadItemImage.enabled = false;
        base.Init(quest, refresh);
    }
}
