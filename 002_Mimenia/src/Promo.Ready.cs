using System.Collections;
using UnityEngine;

public partial class Promo
{
    /// <summary>
    /// Walks the entities as collect does: a ready bubble pops in over each building, and the
    /// farms' crops show ready as if their production had finished.
    /// </summary>
    IEnumerator ready()
    {
        for (int i = Entities.Count - 1; i >= 0; --i)
        {
            var entity = Entities[i];
            var node = Bubbles.GetBubbleNode(entity.Target);
            var group = Bubbles.ShowCustom(node, Bubbles.BPrefab(Bubble.gameObject));
            ShowAnim(group.bubbles[0].gameObject);
            if (entity.Kind == Kind.Farm)
            {
                entity.Target.GetComponentInChildren<PromoFarmBarnAnimatorsController>().OnProduceFinish(null, null);
            }
            yield return new WaitForSeconds(0.02f);
        }
    }
}
