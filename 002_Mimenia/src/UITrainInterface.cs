/*
 * Decides what tapping the train does, returning false on every path. An unrepaired train shows
 * the required level or the repair window. An available train hands over its waiting reward.
 * Otherwise an arrival message or the speed-up window appears, depending on the timer.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;

public class UITrainInterface : WindowBase
{
    public override bool Open(EntityBase _entity)
    {
        if (!Player.Active.IsCurrent())
        {
            return false;
        }

        if (!Player.Current.Quests.TrainIsRepaired)
        {
            if (Player.Current.level < Player.Current.Quests.TrainLevel)
            {
                SoaringText.instance.Init(Player.Current.Quests.TrainLevel, 1f);
                
            }
            else
            {
                UIRepairRailway.Show(Player.Current.Quests.TrainRepairItems, delegate
                {
                    Player.Current.Quests.TryRepairTrain(false);
                });
            }
            return false;
        }

        if (Train.instance.available)
        {
            // The reward is taken only when a bonus is waiting and a randomly picked station
            // present is active.
            if (Player.Current.Quests.TrainBonus.Count > 0 && RailwayStation.Instance.Presents.GetRandom(null).gameObject.activeSelf)
                Player.Current.Quests.TakeTrainReward();

            return false;

        }
        else
        {
            // A positive timer shows the TrainComes text; otherwise the speed-up window opens, and
            // it closes itself once the timer turns positive.
            if (Player.Current.Quests.currentTrainTimer > 0)
            {
                SoaringText.instance.Init(Language.Get("TrainComes"));
            }
            else
            {
                UISpeedUpTrain.Show();
            }
                

        }

        return false;
    }
}
