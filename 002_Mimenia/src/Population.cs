/*
 * Tracks a player's population value and population limit, rebuilt from entity data rather than
 * saved. A static constructor hooks global entity events: entity creation and repair add each
 * entity's "population" and "maxPopulation" values, and destruction with its flag false subtracts
 * them. The same constructor adds a purchase check that refuses an item when its population would
 * push the total past the limit, counting buildings still under construction. Per-entity numbers
 * are read once into a static dictionary keyed by EntityData. The total for pending builders is
 * cached and reset whenever a builder is confirmed or built or a player begins loading.
 * BeforeDeserialize resets the counts to zero and the starting limit, so they are rebuilt as
 * entities appear.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class Population : PlayerStored
{
    public const string NameShort = "ppl";
    public const string NameFull = "Population";

    [PropertyBackingField("Value"), SerializeField]
    private int value;
    [PropertyBackingField("Limit"), SerializeField]
    private int limit;

    [Tooltip("Начальный лимит населения")]
    public int LimitStart = 100;
    
    /// <summary>
    /// Filled on the first lookup from every database entry; being static, it is shared by all
    /// players.
    /// </summary>
    private static Dictionary<EntityData, PopulationInfo> infos = null;

    public event Action OnValuesChanged;
    public static event Action<Population> OnValuesGlobalChanged;


    public static event Action<int> OnValuesDown;
    public static event Action<int> OnValuesUP;
    public static event Action<int> OnLimitUP;

    /// <summary>
    /// null means the builder total must be recomputed on the next read of
    /// IncompletePopulationInfo.
    /// </summary>
    static PopulationInfo? incompleteInfo = null;


    #region HANDLERS 

    static Population()
    {
        EntityBuilder.OnGlobalConfirm += (_builder, _b) => { incompleteInfo = null; };
        EntityBuilder.OnGlobalBuilt += (_base, _b) => { incompleteInfo = null; };

        Player.OnBeforeLoad += (_player, _b) => { incompleteInfo = null; };

        EntityBase.OnEntityCreate += (_e) => OnEntityAppear(_e, 1);
        EntityBase.OnEntityDestroy += (_base, _b) => { if (!_b) OnEntityAppear(_base, -1); };
        EntityRepairable.OnEntityRepaired += (_entity) => { OnEntityAppear(_entity, 1); };


        // Only entries with a positive population value are checked, so limit-only entries always
        // pass. With value 95, 3 pending in builders, an item worth 5 and a limit of 100, 95 + 3 +
        // 5 = 103 > 100 and the purchase is refused.
        EntityData.OnCanBuy += (EntityData _entity, ref bool _buy, ref string _msg) =>
        {
            var info = GetPopulationInfo(_entity);
            if (!info.isFilled)
                return;

            if (info.Value > 0)
                if (Player.Current.Population.Value + IncompletePopulationInfo.Value + info.Value > Player.Current.Population.Limit)
                {
                    _buy = false;
                    _msg = "FailPopulationLimit";
                }
        };
    }

    private void Awake()
    {
        // Forwards each change of this instance to the static event.
        OnValuesChanged += () => OnValuesGlobalChanged.Execute(this);
    }

    private static void OnEntityAppear(EntityBase _entityBase, int _mlt)
    {
        //Временная мера, чтобы не швырять эту информацию в базу данных
        if (_entityBase is EntityBuilder)
            return;

        var pInfo = GetPopulationInfo(_entityBase.EntityData);

        // An unrepaired entity is skipped here and counted later through OnEntityRepaired.
        EntityRepairable er = _entityBase as EntityRepairable;
        if (er != null && !er.IsRepaired)
            return;

        if (!pInfo.isFilled)
            return;

        Player player = _entityBase.Player;

        // _mlt is 1 or -1: a house worth 4 population adds 4 when created and removes 4 when
        // destroyed.
        player.Population.value += pInfo.Value * _mlt;
        player.Population.limit += pInfo.Limit * _mlt;

        player.Population.OnValuesChanged.Execute();

        // The static events receive the entry's raw amounts, not the amounts multiplied by _mlt.
        if (pInfo.Limit * _mlt > 0)
            OnLimitUP.Execute(pInfo.Limit);
        else
            OnValuesDown.Execute(pInfo.Limit);

        if (pInfo.Value * _mlt > 0)
            OnValuesUP.Execute(pInfo.Value);
        else
            OnValuesDown.Execute(pInfo.Value);
    }

    #endregion


    public static PopulationInfo IncompletePopulationInfo
    {
        get
        {
            // Sums the population of what every EntityBuilder of the current player is building;
            // the result stays cached until one of the resets in the static constructor.
            if (incompleteInfo == null)
            {
                List<EntityBuilder> builders = Player.Current.Entities.GetEntities<EntityBuilder>();
                incompleteInfo = new PopulationInfo();
                foreach (var b in builders)
                    incompleteInfo += GetPopulationInfo(b.Entity);
            }

            return (PopulationInfo)incompleteInfo;
        }
    }

    public static PopulationInfo GetPopulationInfo(EntityData _entity)
    {
        if (_entity == null)
            return new PopulationInfo();

        if (infos == null)
        {
            // An EntityData missing from the database entries makes the dictionary indexer below
            // throw.
            infos = new Dictionary<EntityData, PopulationInfo>(EntityDatabase.instance.maxID + 1);
            foreach (EntityData entry in EntityDatabase.instance.entries)
                infos.Add(entry, new PopulationInfo(entry));
        }

        return infos[_entity];
    }

    public struct PopulationInfo
    {
        public bool isFilled;
        public int Value;
        public int Limit;

        public PopulationInfo(DatabaseEntry _entry)
        {
            FilterValuesLocalData fv = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(_entry);
            if (fv != null)
            {
                Value = fv.GetValue("population", 0);
                Limit = fv.GetValue("maxPopulation", 0);
                // isFilled marks entries that affect population at all; with both numbers zero,
                // callers skip the entity.
                isFilled = (Value != 0) || (Limit != 0);
            }
            else
            {
                isFilled = false;
                Value = 0;
                Limit = 0;
            }
        }
        public PopulationInfo(int _value, int _limit)
        {
            Value = _value;
            Limit = _limit;
            isFilled = (Value != 0) || (Limit != 0);
        }

        public static PopulationInfo operator +(PopulationInfo _lhs, PopulationInfo _rhs)
        {
            // Building the result through the two-int constructor keeps isFilled consistent with
            // the summed totals.
            return new PopulationInfo(_lhs.Value + _rhs.Value, _lhs.Limit + _rhs.Limit);
        }
    }



    public int Value
    {
        get { return value; }
        set
        {
            this.value = value;
            OnValuesChanged.Execute();
        }
    }

    public int Limit
    {
        get { return limit; }
        set
        {
            limit = value;
            OnValuesChanged.Execute();
        }
    }

    public override void BeforeDeserialize()
    {
        // Counts restart here and come back through the entity creation events as the save is
        // loaded.
        value = 0;
        limit = LimitStart;
    }

    public override JsonObject Serialize()
    {
        return null;
    }

    public override void Deserialize(JsonObject _data)
    {
    }
}
