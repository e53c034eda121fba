using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Интерфейс над постройкой, который открывается при нажатии на нее во время производства.
/// Кроме того что окно показывает текущее состояние производства, можно
/// 1) <b>Собрать производимое</b> (для этого достаточно кликнуть на здание),
/// 2) <b>Добавить производство</b> (для этого нужно перетащить иконку над полем),
/// 3) <b>Ускорить</b> производство (для этого нужно кликнуть на иконку со временем и заплатить указанное количество монет)</summary>
public class UIProduceInterface : UIFeedBase
{
	/// <summary>Режим работы окна</summary>
	public enum Mode
	{
		/// <summary>идет таймер</summary>
		Timer = 0,
		/// <summary>еда готова, можно собирать</summary>
		Collect,
		/// <summary>Можно запустить новое производство</summary>
		BeginJob
	}

	//info
	private Mode mode;
	private ItemData producing;

	/// <summary>Заполнение информации в окошке о здании</summary>
	/// <param name="_entity">Производящееся здание</param>
	protected override void SetTargets(EntityBase _entity)
	{
		// This window expects producer buildings; any other entity makes this cast throw.
		EntityProducer entity = (EntityProducer) _entity;
		if (entity.IsWorking())
			mode = Mode.Timer;
		else
			mode = entity.IsReady() ? Mode.Collect : Mode.BeginJob;

		// An idle house starts its job at once and shows no window; the null targets make Init
		// close.
		if (mode == Mode.BeginJob && _entity.EntityData.Category == EntityCategory.House)
		{
			((EntityHouse)_entity).StartJob();
			targets = null;
			return;
		}

		List<EntityBase> all;
		switch (mode)
		{
			case Mode.Collect:
			{
				Sprite colect = _entity.GetSettings<ComponentJobQueueSettings>().CollectorImage;
				all = _entity.Player.Entities.GetEntities(typeof(EntityProducer));
				// In Collect mode the targets are every producer that uses the same collector
				// image as the tapped one.
				for (Int32 i = all.Count - 1; i >= 0; --i)
				{
					ComponentJobQueueSettings setColect = all[i].GetSettings<ComponentJobQueueSettings>();
					if (setColect == null || setColect.CollectorImage != colect) all.RemoveAt(i);
				}
				break;
			}
			case Mode.BeginJob:
			{
				// Farms are grouped by IsAnimal, so animal pens and fields are kept apart.
				all = _entity.EntityData.Category != EntityCategory.Farm ? _entity.Player.Entities.GetEntities(_entity.EntityData.Category) :
					_entity.Player.Entities.GetEntities(e =>
					{
						EntityFarm farm = e as EntityFarm;
						return farm != null && e.EntityData.Category == EntityCategory.Farm && farm.IsAnimal == ((EntityFarm)_entity).IsAnimal;
					});
				break;
			}
			default:
				target = _entity;
				return;
		}
		// Moving the tapped building to index 0 makes it target and targetJob.
		all.Remove(_entity);
		all.Insert(0, _entity);
		targets = all.ToArray();
	}

	/// <summary>Обновление информации в окошке о здании</summary>
	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		switch (mode)
		{
			case Mode.Timer:
				_info.ProgressbarTarget = targetJob;
				break;
			case Mode.Collect:
				_info.HarvestSprite = targetJob.Settings.CollectorImage;
				break;
			case Mode.BeginJob:
				List<ItemCraftData> reciepe = targetJob.Settings.RecipeList;
				if (reciepe.Count > 0)
				{
					_info.Receipes = reciepe;
					producing = reciepe[0].Item.Data;
				}
				break;

		}
		ShowPanel();
	}

	/// <summary>Обработка действия когда мышка оказались над целью Drag`n'Drop</summary>
	protected override Boolean DragHandle(GameObject _mouseObject, int _reciepeId)
	{
		EntityView entityView;
		FarmBarnAnimator farmBarnAnimator = _mouseObject.GetComponent<FarmBarnAnimator>();
		if (farmBarnAnimator != null)
		{
			// A barn hit counts only when its owner is one of the targets.
			if (targets.IndexOf(farmBarnAnimator.Owner.View.Entity as EntityProducer) < 0)
				return false;
			farmBarnAnimator.MouseEnter(mode == Mode.BeginJob);
			entityView = farmBarnAnimator.Owner.View;
		}
		else
			entityView = _mouseObject.GetComponent<EntityView>();

		if (entityView == null)
			return false;

		EntityProducer entity = entityView.Entity as EntityProducer;
		// A building already collected or started in this drag is skipped, so passing over it
		// again does nothing.
		if (entity == null || targets.IndexOf(entity) < 0 || IsInCollectedItem(entity))
			return false;

		switch (mode)
		{
			case Mode.Collect:
			{
				//отвечает за то чтобы окно закрывалось при сбоах
				if (entity.IsReady() && entity.TryCollect())
				{
					HidePanelAndItems();
					Festival.UpdateSwipe();
					//отвечает за то чтобы окно закрывалось при сбоах и перетаскиваниях повторно по тем же объектам
					AddInCollectedItem(entity);
					return true;
				}
				break;
			}
			case Mode.BeginJob:
			{
				//если на объект можно положить предмет
				if (entity.IsIdle())
				{
					// The dragged tile is the recipe at its place (InitReciept lays them out in order): two
					// recipes may show the same item, as milk and wheat do.
					DragItemPrefab tile = Array.Find(RecieptItems.GetComponentsInChildren<DragItemPrefab>(), t => t.isDrug);
					ItemCraftData recipe = targetJob.Settings.RecipeList[RecieptItems.IndexOf(tile.GetComponent<LayoutElement>())];
					HidePanelAndItems();
					entity.StartJob(entity.jobs.Settings.RecipeList.Find(r => r.Item.id == recipe.Item.id));
					AddInCollectedItem(entity);
					return true;
				}
				break;
			}
		}
		return false;
	}
}
