/*
 * Shows the progress of the current job in one entity's job queue: the title, the remaining time,
 * a slider and the speed-up price. Open finds the entity's ComponentJobQueueData, and Subscribe
 * attaches handlers to its begin, update and finish events. A begin event sets max from the job's
 * Length, each update turns the remaining Timer into slider and text values, and the finish event
 * closes the window. Subscribe detaches the previous queue first and OnClose detaches as well, so
 * at most one queue is followed at a time.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressInterface : WindowBase
{
    [SerializeField]
    private Button speedUpButton;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private ExpSlider slider;
    private ComponentJobQueueData jobData;
    /// <summary>
    /// Total job length in seconds; stays 60 until a job begins.
    /// </summary>
    private int max = 60;
    public void SetMax(int _max)
    {
        max = _max;
    }
    public void SetProgress(int _seconds)
    {
        timeText.text = Mimenia.SDK.Tools.Clocks.SecToTime(_seconds);
        // The slider shows the elapsed fraction: with max 60 and 15 seconds left, (60 - 15) / 60 =
        // 0.75.
        slider.value = (float)(max - _seconds) / max;
        if (jobData != null)
        {
            priceText.text = GamePricing.SpeedUpPrice(jobData.GetCurrentJob()).ToString();
        }
    }
    public void Subscribe(ComponentJobQueueData _jobData)
    {
        Unsubscribe();
        jobData = _jobData;
        if (jobData == null)
        {
            Debug.Log("Subscribe null jobData");
            // A null queue closes the window instead of leaving it empty.
            Close(false);
            return;
        }
        jobData.OnProduceUpdate += JobUpdate;
        jobData.OnProduceBegin += JobBegin;
        jobData.OnProduceFinish += JobFinish;
        // Shows the current job at once, without waiting for the next event; JobBegin returns
        // early when there is no job.
        JobBegin(jobData, jobData.GetCurrentJob());
    }
    public void Unsubscribe()
    {
        if (jobData == null)
        {
            return;
        }
        jobData.OnProduceUpdate -= JobUpdate;
        jobData.OnProduceBegin -= JobBegin;
        jobData.OnProduceFinish -= JobFinish;
        jobData = null;
    }
    private void JobFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(0);
        Close(false);
    }
    private void JobBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        if (_entityJob == null)
        {
            return;
        }
        SetMax(_entityJob.Length);
        JobUpdate(_componentJobQueueData, _entityJob);
    }
    private void JobUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(_entityJob.Timer);
    }
    private void SpeedUp()
    {
        // The gem bank opens only when CanSpeedUp returns false, meaning the queue's SpeedUp call
        // failed.
        if (!CanSpeedUp())
        {
            UIBank.ShowGem(Mimenia.SDK.Plugins.StatisticTag.SPEEDUP);
        }
    }
    public bool CanSpeedUp()
    {
        // With no queue, no entity or no job there is nothing to speed up, and the result is true,
        // so no bank opens.
        if (jobData == null || jobData.Entity == null || !jobData.GotJob())
        {
            return true;
        }
        EntityBase _entityToPlace = jobData.Entity;
        // The next entity is looked up before SpeedUp changes the queue, and is selected only
        // after SpeedUp succeeds.
        EntityBase entityBase = _ComponentJobQueueDataHelper.GetNextByCategory(_entityToPlace, true, jobData.GetCurrentJob().ID);
        if (!jobData.SpeedUp())
        {
            return false;
        }
        if (entityBase != null)
        {
            entityBase.GetData<ComponentMapObjectData>().OnObjectSelect();
        }
        return true;
    }
    public override bool Open(EntityBase _entity)
    {
        if (_entity == null)
        {
            return false;
        }
        ComponentJobQueueData data = _entity.GetData<ComponentJobQueueData>();
        if (data == null)
        {
            Debug.Log("Trying to init UIProgressInterface with null data");
            return false;
        }
        Subscribe(data);
        titleText.text = _entity.EntityData.name.CapitalLocalize();
        return base.Open(_entity);
    }
    public override void OnClose()
    {
        // The listener is added in OnOpen and removed here, so reopening does not add a second
        // SpeedUp handler.
        speedUpButton.onClick.RemoveAllListeners();
        Unsubscribe();
    }
    public override void OnOpen()
    {
        speedUpButton.onClick.AddListener(SpeedUp);
    }
}
