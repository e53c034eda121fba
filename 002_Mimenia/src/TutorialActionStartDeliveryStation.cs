/*
 * Force-starts the player's delivery entity, first waiting until the helicopter has loaded if it
 * has not. The step completes through ForceStart's callback, not at the end of the coroutine. Two
 * seconds after starting, the vehicle is added to the UI targets and the camera follows it.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionStartDeliveryStation : TutorialAction
{

    public const string Name = "Misc/StartDelivery";
    protected override void Begin()
    {
		if (!Helicopter.Loaded)
		{
			Helicopter.OnLoaded += Init;
			return;
		}
        Init();
    }

    void Init()
    {
        StartCoroutine(StartStation());
    }  


    IEnumerator StartStation()
    {
      
        EntityDelivery delivery = Player.Current.Entities.GetEntity<EntityDelivery>();
        delivery.ForceStart(Complete);

        yield return new WaitForSeconds(2f);
        
   
        Owner.UITargets.Add(delivery.Vehicle.gameObject);
        GameCamera.UpdateRestrictions();
        GameCamera.instance.Follow(delivery.Vehicle.transform);
        yield break;
    }
}
