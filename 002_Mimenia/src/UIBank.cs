/*
 * Bank window listing purchasable bundles from one page of BankBundles. ShowGem stores the
 * statistic tag, activates the window, loads the "gems" page, opens the window through GUIManager
 * and tracks a bank-open event. Loading fills pooled BankItem rows one at a time spread over
 * AnimationTime, and each row buys its own bundle when clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;






public class UIBank : WindowBase {
    private const string coinLocaleKey = "buy_coin";
    private const string gemLocaleKey = "buy_gem";
    private const string goodsLocaleKey = "buy_goods";

    /// <summary>
    /// Set in Awake; the static ShowGem uses it, so Awake must have run first.
    /// </summary>
    static public UIBank instance = null;
    [SerializeField]
    Button closeButton;
    [SerializeField]
    GUIList items;
    [SerializeField]
    Sprite[] typeSprite;
    [SerializeField]
    Text titleText;
    [SerializeField]
    Sprite[] gemImageSprites;
    [SerializeField]
    Sprite[] badges;
    /// <summary>
    /// Stored by ShowGem; not read within this class.
    /// </summary>
    public static StatisticTag statisticTag;

    void LoadItems(string page)
    {
        List<virtualGood> bundles = BankBundles.list.FindAll(vg => { return vg.page.Equals(page); });

        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine(bundles));
    }
    IEnumerator LoadItemCoroutine(List<virtualGood> bundles)
    {
        // Type sprite index from the first bundle's id: coins give 0, gems 1, anything else 2; an
        // empty list gives 0.
        int page = bundles.Count == 0 ? 0 :
            bundles[0].id == Player.Current.Items.Coins.id ? 0 :
                bundles[0].id == Player.Current.Items.Gems.id ? 1 : 2;
        for (int i = 0; i < bundles.Count; i++)
        {
            BankItem bi = (BankItem)items.getElement(i, true);
            bi.transform.localPosition = bi.transform.localPosition;
            // Gem image and badge are picked by row index and by showBanner cast to byte, so both
            // arrays must be long enough for those values.
            Sprite itemSprite = gemImageSprites[i];
            int index = i;
            bi.Init(i, bundles[index], typeSprite[page], itemSprite, badges[(byte) bundles[i].showBanner], bundles[i].price, bundles[i].amount);
            // Spreads the rows over about AnimationTime in total.
            yield return new WaitForSeconds(AnimationTime / bundles.Count);
        }
        StopAllCoroutines();
    }

    public void ShowGemItems()
    {
        LoadItems("gems");
        titleText.text = Language.Get(gemLocaleKey);
    }

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(delegate { this.Close(false); });
    }
    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
    }

    public static void ShowGem(StatisticTag pStatisticTag)
    {
        statisticTag = pStatisticTag;
        instance.gameObject.SetActive(true);
        instance.ShowGemItems();
        GUIManager.Instance.GetWindow<UIBank>().Open();
        Statistics.TrackEvent("Monetization", "Bank Open", pStatisticTag.ToString());
    }
}
