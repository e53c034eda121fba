/*
 * Runs the HUD's resource fly-in effects: pooled particles carrying an item or people icon are
 * spawned at a world or screen point and sent toward the matching indicator. World positions go
 * through the main camera to screen space, then onto this canvas rect through the HUD camera, and
 * FollowRoutine keeps a burst pinned to its world point each frame. Counters per item and per
 * indicator track bursts in flight, so each indicator starts its animation on the first burst and
 * ends it on the last, and the last burst settles on the player's real count. Materials are built
 * once per sprite and cached.
 */
using UnityEngine;
using System.Collections.Generic;

using Mimenia.SDK.Items;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Data;

public class HUD : MonoBehaviour {

    /// <summary>
    /// Maps an item id to the indicator that receives its particles; ids without a link go to
    /// storageIndicator.
    /// </summary>
    [System.Serializable]
    public class IndicatorLink {
        [Id(typeof(ItemDatabase))]
        public int ItemID;
        public ResourceIndicator Indicator;
    }

    public static HUD instance;

    public Camera camera;
    public static Camera Camera;
    public static RectTransform rect;
    [SerializeField]
    private Transform particlePrefab;
    [SerializeField]
    private ResourceIndicator storageIndicator;
    [SerializeField]
    private PeopleIndicator peopleIndicator;
    [SerializeField]
    private IndicatorLink[] links = new IndicatorLink[0];
    
    /// <summary>
    /// Bursts in flight per indicator; itemAnimCount counts them per item id, and particleCount
    /// sums the scaled amounts of bursts in flight.
    /// </summary>
    private Dictionary<ResourceIndicator, int> targetCounts = new Dictionary<ResourceIndicator, int>();
    private int[] itemAnimCount;
    private Material[] itemMaterials;
    /// <summary>
    /// itemMaterials caches by item id and materialDict by sprite, so items sharing an icon share
    /// one material.
    /// </summary>
    private Dictionary<Sprite, Material> materialDict = new Dictionary<Sprite, Material>();
    private int particleCount = 0;
    public static event System.Action<int> OnAnimationEnd;

    void Awake() {
        instance = this;
        if (camera == null)
            camera = transform.parent.GetComponentInChildren<Camera>();
        Camera = camera;
        rect = GetComponent<RectTransform>();
        // Sized maxID + 1 so any id from 0 to maxID indexes it directly.
        itemAnimCount = new int[ItemDatabase.instance.maxID + 1];
        itemMaterials = new Material[itemAnimCount.Length];
        // Dictionary.Add throws if an indicator appears twice, including the storage or people
        // indicator listed in links.
        foreach (IndicatorLink link in links)
            targetCounts.Add(link.Indicator, 0);
        targetCounts.Add(storageIndicator, 0);
        targetCounts.Add(peopleIndicator, 0);
    }

    void Destroy() {
        instance = null;
    }

    public void ShowResourceDrop(Transform worldObject, List<Item> items) {
        // Each item's Count is passed as the amount to the three-argument overload, which skips
        // zero counts.
        foreach (Item item in items)
            SetupResourceParticlesToWorldPoint(item.id, worldObject.position, (int)item.Count);
    }


    public void SetupResourceParticlesToWorldPoint(int id, Vector3 position, int addedAmount, int currentAmount) {
        // World to screen with the main camera, then screen to a point on this rect's plane
        // through the HUD camera.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(UnityEngine.Camera.main, position);
        Vector3 localGUIPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPoint, camera, out localGUIPosition);
        Transform particle = SetupResourceParticles(id, localGUIPosition, addedAmount, currentAmount);
        StartCoroutine(FollowRoutine(position, particle));
    }

    public Transform SetupResourceParticles(Vector3 position, int removedAmount) {
        if (removedAmount == 0) return null;
        AttractedParticles particle = SpawnResourceParticle(position, ShopWindow.GetPriceSprite(SpritesEnum.People));
        particle.Set(null, default(Vector3), removedAmount, null, null, null);
        return particle.transform;
    }

    public Transform SetupPeopleResourceParticles(Vector3 position) {
        PeopleIndicator peopleIndicator = this.peopleIndicator;
        AttractedParticles particle = SpawnResourceParticle(position, ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople));
        // One particle into the people indicator; intermediate and final hits pulse it.
        particle.Set(peopleIndicator.target, default(Vector3), 1, () => peopleIndicator.Pulse(), () => peopleIndicator.FinalPulse(), null,1.5f,1);
        return particle.transform;
    }

    public Transform SetupPeopleResourceParticles(Vector3 position, int addedAmount) {
        ResourceIndicator targetIndicator = this.peopleIndicator;
        AttractedParticles particle = SpawnResourceParticle(position, ShopWindow.GetPriceSprite(SpritesEnum.People));
        // Set returns an amount, which is passed to SetTargetValue with the current population so
        // the indicator tweens toward it as particles land.
        int amnt = particle.Set(targetIndicator.target, default(Vector3), addedAmount, () => {
            targetIndicator.Pulse(); targetIndicator.ValueTweenProgress();
        }, () => {
            targetIndicator.FinalPulse(); targetIndicator.ValueTweenProgress();
        }, null);
        targetIndicator.SetTargetValue(Mimenia.SDK.Player.Current.Population.Value, amnt);
        return particle.transform;
    }

    public void SetupResourceParticlesToWorldPoint(int id, Vector3 position, int removedAmount) {
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(UnityEngine.Camera.main, position);
        Vector3 localGUIPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPoint, camera, out localGUIPosition);
        Transform particle = SetupResourceParticles(id, localGUIPosition, removedAmount);
        if (particle != null)
            StartCoroutine(FollowRoutine(position, particle));
    }

    IEnumerator FollowRoutine(Vector3 worldPosition, Transform particle) {
        RectTransform r = GetComponent<RectTransform>();
        Camera c = camera;
        // Recomputed each frame so the burst stays over the world point while the main camera
        // moves; the loop ends once the particle is no longer active in the hierarchy.
        while (particle.gameObject.activeInHierarchy) {
            Vector2 p = RectTransformUtility.WorldToScreenPoint(UnityEngine.Camera.main, worldPosition);
            Vector3 pos;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(r, p, c, out pos);
            particle.position = pos;
            yield return null;
        }
    }
    public Transform SetupResourceParticles(int id, Vector3 position, int addedAmount, int currentAmount) {
        ItemData d = DataManager.items[id];
        // Returning before the counters change keeps them balanced when the item has no data.
        if (d == null) return null;
        AttractedParticles particle = SpawnResourceParticle(position, d);
        // Shrinks bursts as more particles are in flight: particleCount 0 gives 1 and 80 gives
        // 0.5, so addedAmount 10 yields amnt 5.
        float amountModifier = 80.0f / (80.0f + particleCount);
        int amnt = Mathf.CeilToInt(addedAmount * amountModifier);


        itemAnimCount[id]++;
        ResourceIndicator targetIndicator = this.GetIndicator(id);
        // Post-increment: only the first burst toward this indicator starts its animation.
        if (targetCounts[targetIndicator]++ == 0)
            targetIndicator.AnimationStart();

        particle.Set(targetIndicator.target, default(Vector3), addedAmount, () => {
            targetIndicator.Pulse();
            targetIndicator.SetTargetValue(currentAmount, 1);
            targetIndicator.ValueTweenProgress();
        }, () => {
            targetIndicator.FinalPulse();
            // While other bursts for this id are still flying, the indicator targets
            // currentAmount; the last one to land uses the player's actual item count.
            targetIndicator.SetTargetValue(((--itemAnimCount[id]) > 0) ? currentAmount : Mimenia.SDK.Player.Current.Items.ItemCount(id), 1);
            targetIndicator.ValueTweenProgress();
            // The last burst landing on the indicator ends its animation, and its scaled amount is
            // taken back out of particleCount.
            if (--targetCounts[targetIndicator] <= 0)
                targetIndicator.AnimationEnd();
            particleCount -= amnt;
            OnAnimationEnd.Execute(id);
        }, null, 1, amountModifier, id == Mimenia.SDK.Player.Current.Items.Experience.id);
        particleCount += amnt;

        return particle.transform;
    }

    public Transform SetupResourceParticles(int id, Vector3 position, int removedAmount) {
        if (removedAmount == 0) return null;
        ItemData d = DataManager.items[id];
        // Coins are handled apart: the particle spawns at the coin indicator's camera point and
        // receives position where the other calls pass a default vector.
        bool isCoin = id == ItemDatabase.instance.basicCurrencyId;

        if (isCoin) {
            ResourceIndicator targetIndicator = GetIndicator(id);
            Vector3 targetPoint = DropContainer.GetCameraPoint(targetIndicator.target.transform);
            AttractedParticles coinParticle = SpawnResourceParticle(targetPoint, d);
            var amnt = coinParticle.Set(null, position, removedAmount, null, null, () => targetIndicator.ValueTweenProgress(), 1);
            // The target value is the player's coin count, paired with the amount returned by Set.
            targetIndicator.SetTargetValue((int)Mimenia.SDK.Player.Current.Items.Coins.Count, amnt);
            return coinParticle.transform;
        } else {
            AttractedParticles particle = SpawnResourceParticle(position, d);
            particle.Set(null, default(Vector3), removedAmount);
            return particle.transform;
        }
        

    }

    ResourceIndicator GetIndicator(int id) {
        // Scans from the end, so if an id is linked twice the later link wins.
        for (int i = links.Length - 1; i >= 0; i--)
            if (links[i].ItemID == id)
                return links[i].Indicator;
        return storageIndicator;
    }

    AttractedParticles SpawnResourceParticle(Vector3 position, ItemData _item) {
        AttractedParticles tempParticle = PoolManager.Pools["particles"].Spawn(particlePrefab, position, Quaternion.identity).GetComponent<AttractedParticles>();

        Renderer renderer = tempParticle.GetComponent<Renderer>();
        // Looks up the id cache first; on a miss the sprite cache is checked before a new material
        // is built, so each icon gets at most one material.
        Material m = itemMaterials[_item.id];
        if (m == null) {
            if (!materialDict.TryGetValue(_item.icon, out m)) {
                m = CreateMaterial(renderer.sharedMaterial, _item.icon);
                materialDict.Add(_item.icon, m);
            }
            itemMaterials[_item.id] = m;
        }
        renderer.sharedMaterial = m;

        return tempParticle;
    }

    AttractedParticles SpawnResourceParticle(Vector3 position, Sprite _icon) {
        AttractedParticles tempParticle = PoolManager.Pools["particles"].Spawn(particlePrefab, position, Quaternion.identity).GetComponent<AttractedParticles>();

        Renderer renderer = tempParticle.GetComponent<Renderer>();
        Material m;
        if (!materialDict.TryGetValue(_icon, out m)) {
            m = CreateMaterial(renderer.sharedMaterial, _icon);
            materialDict.Add(_icon, m);
        }
        renderer.sharedMaterial = m;

        return tempParticle;
    }

    Material CreateMaterial(Material _source, Sprite _icon) {
        Material m = new Material(_source);
        m.name = _icon.name;
        m.mainTexture = _icon.texture;
        // Offset and scale select only the sprite's region of its texture; e.g. a rect with min
        // (0.5, 0) and size (0.5, 0.25) shows the lower quarter of the right half.
        Rect newRect = _icon.UVs();
        m.mainTextureOffset = newRect.min;
        m.mainTextureScale = newRect.size;
        return m;
    }


}
