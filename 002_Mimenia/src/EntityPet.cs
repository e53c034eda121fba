/*
 * Makes a map entity that is tamed through a job recipe. Init takes the job data and picks a
 * recipe as RepairInfo; when production finishes, the entity is marked repaired and a tent ribbon
 * is shown. The map's first-select handler then routes a click. While repairing, it claims the
 * drop or shows progress. Before the repair, it checks the surrounding area and the player level,
 * then opens the taming window, whose confirmation starts TryRepair.
 */
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

/// <summary>
/// Сущность питомца, которого можно приручить.
/// </summary>
[RequireComponent(typeof(ComponentJobQueueData))]
public class EntityPet : EntityRepairable {

    #region implemented abstract members of EntityBase

    public override event Action OnFinalClick;

    protected override void Init() {
        Job = GetData<ComponentJobQueueData>();
        if (Job != null) {
            Job.OnProduceFinish += (_data, _job) => {
                if (ViewObject != null) {
                    TentGenerator t = ViewObject.GetComponent<TentGenerator>();
                    if(t != null){
                        t.RibbonVisible = true;
                    }
                }
                IsRepaired = true;
            };
            // The recipe for the item database's expId is preferred; otherwise a recipe from
            // RecipeList is used.
            RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? 
                         Job.Settings.RecipeList.First((ItemCraftData)null);
        }
        Map = GetData<ComponentMapObjectData>();
        if (Map != null) {
            Map.IsDraggable = false;
            Map.IsClickableSet(this, true, 2);
            Map.OnSelectFirst += (bool _b) => {
                // Without a selection or a recipe, the handler returns true and does nothing.
                if (_b & RepairInfo != null) {
                    if (IsRepairing) {
                        // Once a drop is waiting, clicking is switched off, all drops are claimed
                        // and OnFinalClick fires; otherwise the progress window opens.
                        if (Job.GotDrop()) {
                            Map.IsClickableSet(this, false, 200);
                            Job.ClaimDropAll(true);
                            isRepaired = true;
                            OnFinalClick.Execute();
                        }else{
                            WindowBase.Open<UIProgressInterface>().Open(this);
                        }
                        return false;
                    }
                    if (!isRepaired) {
                        Area = AreaManager.FindArea(ViewObjectPosition);
                        if (Area != null) {
                            // The required level is the higher of the area level and the recipe
                            // level; for example, area 5 and recipe 8 give 8.
                            int lvl = Mathf.Max(Area.Level, RepairInfo.Level);
                            if (Area.Unlocked) {
                                IPet p = ViewObject.GetComponent<IPet>();
                                if (Player.level < lvl) {
                                    SoaringText.instance.Init(lvl, 1f);
                                }else{
                                    WindowBase.Open<UITamePets>().Init(p.Image, p.Name, 
                                    	RepairInfo.Components, () => {
                                        TryRepair(true);
                                    });
                                }
                                return true;
                            }
                            // A locked area that is clickable is activated and selected instead,
                            // with the level hint shown when the player's level is too low.
                            if (Area.IsClickable) {
                                AreaManager.instance.Activate(Area.Index);
                                GUIManager.Instance.OnAreaSelect(Area);
                                if (Player.level < lvl) {
                                    SoaringText.instance.Init(lvl, 1f);
                                }
                            }
                            return true;
                        }
                    }
                    return false;
                }
                return true;
            };
        }
    }

    #endregion
}
