/*
 * Makes a map entity that can be tapped while active. Setting IsActive runs a state change, whose
 * handler picks an animation and turns clickability on the map component on or off. A first-select
 * tap on an active entity goes to ClickerManager; if that click succeeds, the CLICKER quest event
 * fires and the entity returns to idle. Init must run before IsActive is set, because the state
 * handler uses the map component that Init stores.
 */
namespace Mimenia.SDK.Entities
{
    using Quests;

    public class EntityClicker : EntityGarbage
    {
        public bool IsAvailable;
        private bool isActive;

        private ComponentMapObjectData map;

        public EntityClicker() { }

        public bool IsActive
        {
            get { return this.isActive; }

            set
            {
                this.isActive = value;
                this.StateChange(value ? EntityState.PRODUCE : EntityState.IDLE);
            }
        }


        protected override void Init()
        {
            base.Init();
            this.map = this.GetData<ComponentMapObjectData>();
            this.map.OnSelectFirst += this.OnTap;
            this.IsAvailable = true;
        }

        /// <summary>
        /// Returns true for any tap while active, even when DoClick refuses the click, and false
        /// otherwise.
        /// </summary>
        private bool OnTap(bool _b)
        {
            if (this.IsActive)
            {
                if (ClickerManager.Instance.DoClick(this))
                {
                    QuestManagerBasic.OnCompleteQuestType.Execute(QuestType.CLICKER);
                    this.IsActive = false;
                }

                return true;
            }

            return false;
        }

        protected override EntityState OnStateChanged(EntityState _newState)
        {
            // The default state is handled like IDLE, which means not clickable.
            if (_newState == default(EntityState) || _newState == EntityState.IDLE)
            {
                this.anims.SwitchToState(this.CurrentEntityState != _newState ? "idle" : "harvest");
                this.map.IsClickableSet(this, false, 0);
            }
            else
            {
                this.anims.SwitchToState(this.CurrentEntityState != _newState ? "grow" : "ready");
                // Any state other than default or IDLE makes the entity clickable, with 15 passed
                // to the map.
                this.map.IsClickableSet(this, true, 15);
            }

            return _newState;
        }

        protected override void OnViewEnable() { }

        public override JsonObject Serialize()
        {
            return null;
        }
    }
}
