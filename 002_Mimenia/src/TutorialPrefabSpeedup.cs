/*
 * Guides the player through speeding up a job on one target entity in three steps: select the
 * entity, press the speed-up button, or open it up again. Begin picks the first step from the
 * button and job state. The static OnShow and OnHide callbacks and the job's finish event then
 * move between steps, each time calling UpdateStage to redo the camera permissions, arrow, text
 * and camera view. OnEnd clears the callbacks, permissions, arrow and subscriptions.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;


public class TutorialPrefabSpeedup : TutorialPrefab
{
    public const string Name = "Entities/SpeedUp";

    public StringLocale TextNoJobs;
    public StringLocale TextTap;
    public StringLocale TextSpeedup;

    [Header("Misc")]
    public bool UnblockOpenPart;
    public bool OpenTents = true;

    public bool InstantComplete;
    
    private StageType stage;

    private ComponentJobQueueData job;

    protected override void OnBegin()
    {
        job = null;
        // Scans targets from the last one and keeps the first that has a job queue.
        for (int i = Owner.Targets.Count - 1; i >= 0; i--)
        {
            job = Owner.Targets[i].GetData<ComponentJobQueueData>();
            if (job != null)
                break;
        }

        if (job == null)
        {
            Debug.LogError("No targets or targets does not have Job component" );
            Complete();
            return;
        }

        // A button already on screen goes straight to DoSpeedup. Otherwise a queued job means the
        // entity should be tapped, and no job means OpenUp.
        if (UISpeedUpButton.Current == null)
        {
            stage = job.GotJob() ? StageType.Select : StageType.OpenUp;
        }
        else
            stage = StageType.DoSpeedup;


        job.OnProduceFinish += OnFinish;
        // Only builder entities are watched for destruction, which completes the stage when the
        // flag is false.
        if (job.Entity is EntityBuilder)
            job.Entity.OnThisEntityDestroy += OnComplete;

        // These assignments replace any callbacks already set on the static button fields.
        UISpeedUpButton.OnShow = () =>
        {
            stage = StageType.DoSpeedup;
            UpdateStage();
        };

        UISpeedUpButton.OnHide = () =>
        {
            stage = job.GotJob() ? StageType.Select : StageType.OpenUp;
            UpdateStage();
        };

        AddPause();
        UpdateStage();
        // Runs the current job right away, after the first step is shown.
        if (InstantComplete)
        {
            job.DoCurrentJob();
        }
    }

    private void UpdateStage()
    {
        if (job == null)
        {
            Complete();
            return;
        }
        switch (stage)
        {
            case StageType.Select:

                // UnblockOpenPart allows all interaction; otherwise only this entity may be
                // clicked.
                if (UnblockOpenPart)
                    GameCamera.Allow(this, GameCamera.Restrictions.Everything, null, null);
                else
                    GameCamera.Allow(this, GameCamera.Restrictions.None, new EntityBase[] { job.Entity }, null);


                FloatingGUI.ArrowShow(Root, job.Entity.ViewObjectTransform,Vector3.up);
                if (TextTap.IsAssigned())
                    UITutorialInterface.Show(TextTap, null, UITutorialInterface.TutorialPosition.TopLeft);

                GameCamera.instance.Show(job.Entity.ViewObjectWorldPosition);
                GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close, false);

                break;
            case StageType.DoSpeedup:

                // After this, the speed-up button is the only UI target passed to Allow.
                UITargets.Clear();
                UITargets.Add(UISpeedUpButton.Current.gameObject);

                GameCamera.Allow(this,GameCamera.Restrictions.None, null, UITargets);
                FloatingGUI.ArrowShow(Root, UISpeedUpButton.Current.transform,Vector3.up);

                if (TextSpeedup.IsAssigned())
                    UITutorialInterface.Show(TextSpeedup, null, UITutorialInterface.TutorialPosition.TopRight);

                break;
            case StageType.OpenUp:
                GameCamera.Allow(this, GameCamera.Restrictions.None, new EntityBase[] { job.Entity }, null);
                // For a non-builder, or with OpenTents off, OpenUp simply completes, so a finished
                // job ends the stage.
                if (job.Entity is EntityBuilder && OpenTents)
                {
                    if (TextNoJobs.IsAssigned())
                        UITutorialInterface.Show(TextNoJobs, null, UITutorialInterface.TutorialPosition.TopLeft);
                    GUIManager.Instance.CloseAllWindows(false);
                    FloatingGUI.ArrowShow(Root, job.Entity.ViewObjectTransform,Vector3.up);
                    GameCamera.instance.Show(job.Entity.ViewObjectWorldPosition);
                    GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close, false);
                }
                else
                {
                    Complete();
                }
  
                break;

        }
    }

    protected override void OnEnd()
    {
        UITutorialInterface.Hide();
        // Nulled so that the button no longer drives this stage after it ends.
        UISpeedUpButton.OnShow = null;
        UISpeedUpButton.OnHide = null;
        GameCamera.Disallow(this);

        FloatingGUI.Hide(Root);

        if (job != null)
        {
            job.OnProduceFinish -= OnFinish;
            job.Entity.OnThisEntityDestroy -= OnComplete;
        }
    }

    private void OnFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {

        // A finished job always leads to OpenUp, whatever the current step.
        stage = StageType.OpenUp;
        UpdateStage();
    }

    private void OnComplete(bool _b)
    {
        if (!_b)
            Complete();
    }

    enum StageType
    {
        Select,
        DoSpeedup,
        OpenUp,
        
    }
}
