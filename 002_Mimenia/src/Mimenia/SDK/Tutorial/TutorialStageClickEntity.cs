/*
 * Completes once the player clicks any of the owner's target entities. Begin lets the camera
 * interact with the targets and subscribes to each target's map-object data. End withdraws the
 * camera permission and detaches from exactly the list it subscribed to.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    public class TutorialStageClickEntity : TutorialCondition {

        public const string Name = "Conditions/OnEntityClick";

        public const string Description = "Ждёт нажатия на любую из целей.";

        [Tooltip("Если установить галочку, то нажатие будет срабатывать при любом клике. Если оставить false, то только при клике, который открывает интерфейс.")]
        public bool HighPriority;

        /// <summary>
        /// Stays null when Begin exits early, so End skips unsubscribing.
        /// </summary>
        private List<ComponentMapObjectData> SubscribedTo;

        protected override void Begin() {
            if (Owner.Targets.Count == 0) {
                Complete();
                return;
            }

            SubscribedTo = new List<ComponentMapObjectData>();

            GameCamera.Allow(this, GameCamera.Restrictions.None, Owner.Targets);

            foreach (EntityBase entityBase in Owner.Targets) {
                ComponentMapObjectData data = entityBase.GetData<ComponentMapObjectData>();
                if (data == null)
                    continue; // Objects without map object are unlikely to be clicked

                SubscribedTo.Add(data);

                // HighPriority picks OnSelectFirst or OnSelectSecond. It must not change between
                // Begin and End, or End detaches from the other event and leaves the handler
                // attached.
                if (HighPriority)
                    data.OnSelectFirst += OnFirstSelect;
                else
                    data.OnSelectSecond += OnSelect;
            }
        }

        protected override void End()
        {
            GameCamera.Disallow(this);
            if (SubscribedTo != null) {
                foreach (ComponentMapObjectData data in SubscribedTo) {
                    if (HighPriority)
                        data.OnSelectFirst -= OnFirstSelect;
                    else
                        data.OnSelectSecond -= OnSelect;
                }
            }

            SubscribedTo = null;
        }

        /// <summary>
        /// Returns the incoming flag unchanged, so completing the stage does not alter the select
        /// result.
        /// </summary>
        private bool OnFirstSelect(bool _b) {
            Complete();
            return _b;
        }

        private void OnSelect(bool _b) {
            Complete();
        }
    }

}
