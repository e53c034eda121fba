/*
 * Runs a scripted promo scene. Awake registers a window check that refuses every window, and
 * OnEnable closes all windows and plays a cutscene after a CallTimeout delay of 4. Public step
 * methods such as BaseShow, DynamicShow, Collect, Message and CallSteamship do nothing outside
 * play mode; when playing, they reveal buildings, start farm growth, drop rewards, add a bubble or
 * summon the steamship. OnValidate rebuilds Entities from the House, Farm and Shop showers, sorted
 * along a diagonal, and Collect walks that list from the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CinemaDirector;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

public partial class Promo : MonoBehaviour
{
    public Cutscene TargetCutscene;
    public BatchAnimatorBase[] ShowersBasic;
    public BatchAnimatorBase[] ShowersDynamic;
    public BatchShower[] Houses;
    public BatchShower[] Shops;
    public BatchShower[] Farms;
    public GameObject ElvisPrefab;
    public Bubble Bubble;

    /// <summary>
    /// Pairs a revealed target with its kind. The list is serialized so the order computed in the
    /// editor is kept at runtime.
    /// </summary>
    [Serializable]
    class Entity
    {
        public Kind Kind;
        public Transform Target;
    }

    [SerializeField]
    List<Entity> Entities = new List<Entity>();

    void Awake()
    {
        // CantOpen returns false for every window passed to it.
        WindowBase.CanOpenGlobal += CantOpen;

        foreach (var targetShop in Shops)
        {
            // When a shop batch finishes, each revealed shop's child Animator plays "start".
            // Collect later plays "end" on the same kind of animator.
            targetShop.OnFinish += (t) =>
            {
                foreach (var target in t.Targets)
                {
                    var a = target.GetComponentInChildren<Animator>();
                    a.Play("start");
                }
            };
        }
    }

    bool CantOpen(WindowBase _windowBase)
    {
        return false;
    }

    void OnEnable()
    {
        if (TargetCutscene != null)
        {
            this.CallTimeout(() =>
            {
                GUIManager.Instance.CloseAllWindows(true);
                TargetCutscene.Play();
            }, 4);
        }
    }

    public void BaseShow()
    {
        if (Application.isPlaying == false)
        {
            return;
        }
        // Only BaseShow stops all coroutines on this component before starting, which also ends
        // any running dynamic or collect sequence. The other steps start a new coroutine on every
        // call.
        StopAllCoroutines();
        StartCoroutine(baseShow());
    }

    public void DynamicShow()
    {
        if (Application.isPlaying == false)
        {
            return;
        }
        StartCoroutine(dynamicShow());
    }

    public void Ready()
    {
        if (Application.isPlaying == false)
        {
            return;
        }
        StartCoroutine(ready());
    }

    public void Collect()
    {
        if (Application.isPlaying == false)
        {
            return;
        }
        StartCoroutine(collect());
    }

    public void Message()
    {
        if (Application.isPlaying == false)
        {
            return;
        }
        var node = Bubbles.GetBubbleNode(ElvisPrefab.transform);
        var bubble = Instantiate(Bubble.gameObject).GetComponent<Bubble>();
        // The bubble is parented under the bubble node found from ElvisPrefab's transform, keeping
        // its local transform, and is then centred on that node.
        bubble.transform.SetParent(node, false);
        bubble.transform.localPosition = Vector3.zero;
    }

    public void CallSteamship()
    {
        if (Application.isPlaying == false)
        {
            return;
        }
        Player.Current.Quests.TryRepairShip(true);
        Steamship.instance.SummonShip(null, true);
    }

    IEnumerator baseShow()
    {
        foreach (var shower in ShowersBasic)
        {
            // Each shower is started 0.5 s after the previous one, without waiting for it to
            // finish, so the reveals overlap.
            shower.Show();
            yield return new WaitForSeconds(0.5f);
        }
    }

    IEnumerator dynamicShow()
    {
        foreach (var shower in ShowersDynamic)
        {
            shower.Show();
            yield return new WaitForSeconds(0.5f);
        }
        foreach (var shower in Farms)
        {
            foreach (var o in shower.Targets)
            {
                var ctrl = o.GetComponentInChildren<PromoFarmBarnAnimatorsController>();
                // Each farm target starts growth on only the first animator of its controller.
                ctrl.StartGrowAnim(FarmBarmAnimState.grow, ctrl.animators.First());
            }
        }
    }

    IEnumerator collect()
    {
        // j counts up from 1 across all kinds while i walks the list backwards, so rewards grow
        // with collection order. A house collected third drops 100 + 3 × 25 = 175 basic currency,
        // a shop uses a base of 500, and a farm drops 50 + 5 × j of the secondary currency.
        int j = 0;
        for (int i = Entities.Count - 1; i >= 0; --i)
        {
            ++j;
            var entity = Entities[i];
            var node = Bubbles.GetBubbleNode(entity.Target);
            Bubbles.HideAll(node, false);
            switch (entity.Kind)
            {
                case Kind.House:
                    AudioController.Play("coin", entity.Target);
                    DropContainer.Instance.Drop(ItemDatabase.instance.basicCurrencyId, 100 + (j * 25), node.gameObject);
                    break;

                case Kind.Shop:
                    AudioController.Play("coin", entity.Target);
                    var animator = entity.Target.GetComponentInChildren<Animator>();
                    animator.Play("end");
                    DropContainer.Instance.Drop(ItemDatabase.instance.basicCurrencyId, 500 + (j * 25), node.gameObject);
                    break;

                case Kind.Farm:
                    AudioController.Play("boxPick", entity.Target);
                    var ctrl = entity.Target.GetComponentInChildren<PromoFarmBarnAnimatorsController>();
                    foreach (var animator2 in ctrl.animators)
                    {
                        animator2.StartAnimation(FarmBarmAnimState.harvest, 1);
                    }
                    DropContainer.Instance.Drop(ItemDatabase.instance.secondaryCurrency.id, 50 + (j * 5), node.gameObject);
                    break;
            }
            // Every entity also drops one experience item, then the loop waits 0.02 s before the
            // next entity.
            AudioController.Play("exp");
            DropContainer.Instance.Drop(ItemDatabase.instance.expId, 1, node.gameObject);
            yield return new WaitForSeconds(0.02f);
        }
    }

    void ShowAnim(GameObject _target)
    {
        var scale = _target.transform.parent.localScale;
        TweenScaleMulti.Begin(_target.transform.parent.gameObject, 0.2f, scale,
            Vector3.one * 0.1f,
            Vector3.one * 1.1f,
            Vector3.one);
    }

    void OnValidate()
    {
        // The list is rebuilt from scratch on each validation, so hand edits to Entities are
        // replaced.
        Entities.Clear();
        foreach (var h in Houses)
        {
            foreach (var o in h.Targets)
            {
                Entities.Add(new Entity() { Kind = Kind.House, Target = o.transform });
            }
        }
        foreach (var h in Farms)
        {
            foreach (var o in h.Targets)
            {
                Entities.Add(new Entity() { Kind = Kind.Farm, Target = o.transform });
            }
        }
        foreach (var h in Shops)
        {
            foreach (var o in h.Targets)
            {
                Entities.Add(new Entity() { Kind = Kind.Shop, Target = o.transform });
            }
        }
        // right is about (−0.707, 0, 0.707), so entities sort ascending by (z − x) scaled by
        // 0.707. A target at (2,0,0) scores −1.41 and one at (0,0,2) scores 1.41. Because Collect
        // walks from the end, the largest z − x is collected first.
        var right = new Vector3(-1, 0, 1).normalized;
        Entities.Sort((l, r) =>
        {
            var dl = Vector3.Dot(l.Target.position, right);
            var dr = Vector3.Dot(r.Target.position, right);
            float resultT = dl - dr;
            // Math.Sign turns the float difference into the −1, 0 or 1 that Sort expects.
            int result = Math.Sign(resultT);
            return result;
        });
    }

    enum Kind
    {
        House,
        Shop,
        Farm
    }
}
