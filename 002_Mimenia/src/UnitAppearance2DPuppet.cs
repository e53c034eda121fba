using System.Collections.Generic;
using UnityEngine;


#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Animations;
#endif

[RequireComponent(typeof(Billboard))]
public class UnitAppearance2DPuppet : UnitAppearance
{
    public string OnTapAnimation;
    
    private readonly List<Transform> transforms = new List<Transform>();
    private Vector3[] positions;
    private Quaternion[] rotations;
    private bool[] activeFlags;

    protected override void Awake()
    {
        base.Awake();
        SavePose();
    }

    public override void TriggerState(int activeStateID)
    {
        if (this.animator == null || !this.animator.isInitialized)  return;
        if (this.animator.HasState(0, activeStateID))   this.animator.Play(activeStateID, 0);
    }

    public override void TriggerState(string _stateName)
    {
        if (this.animator == null) return;
            
        LoadPose();
        this.animator.Play(_stateName);
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        CheckAnimDirection(position);
        TriggerState(Hash.idMove);
    }

    public void OnMove(Vector3 targetPosition, Vector3 startPosition, float speed = 1)
    {
        CheckAnimDirection(targetPosition, startPosition);
        TriggerState(Hash.idMove);
    }
    
    public override void OnStop()
    {
        if (this.idleAnimationStates.Count > 0)
        {
            string idleState = this.idleAnimationStates[Random.Range(0, this.idleAnimationStates.Count)];
            TriggerState(UnitAppearance.customStateToHash[idleState]);
        }
    }
    
    public override void OnDeath() {}
    
    public override void OnAttack(Vector3 position)
    {}
    
    public override void OnPause()
    {
        if (string.IsNullOrEmpty(this.OnTapAnimation))
        {
            return;
        }
        this.animator.Play(this.OnTapAnimation);
    }
    
    public override void TurnToPlayer() {}

    public override void Flash() {}

    private void SavePose()
    {
        this.GetComponentsInChildren(true, this.transforms);
        this.transforms.Remove(this.transform);

        this.positions = new Vector3[this.transforms.Count];
        this.rotations = new Quaternion[this.transforms.Count];
        this.activeFlags = new bool[this.transforms.Count];

        for (int i = 0; i < this.transforms.Count; i++)
        {
            this.positions[i] = this.transforms[i].localPosition;
            this.rotations[i] = this.transforms[i].localRotation;
            this.activeFlags[i] = this.transforms[i].gameObject.activeSelf;
        }
    }

    private void LoadPose()
    {
        if (this.transforms == null)    return;
        
        for (var i = 0; i < this.transforms.Count; i++)
        {
            var transform = this.transforms[i];
            if (transform == null) continue;

            transform.localPosition = this.positions[i];
            transform.localRotation = this.rotations[i];
            transform.gameObject.SetActive(this.activeFlags[i]);
        }
    }
}
