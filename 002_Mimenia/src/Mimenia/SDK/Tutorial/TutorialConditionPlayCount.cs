/*
 * Waits until another tutorial's play count meets a comparison against Count. Begin checks the
 * stored count at once unless the target is playing. Otherwise it listens to Tutorials.OnEnd,
 * which delivers the target's count when that tutorial ends, and End detaches that listener.
 */
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    // ReSharper disable once InconsistentNaming
    public class TutorialConditionPlayCount : TutorialCondition
    {
        public const string Name = "Conditions/TutorialPlayCount";

        public Tutorial Target;
        public ConditionType Type;
        public short Count;

        public enum ConditionType
        {
            NotPlayed,
            Played,
            ExactValue,
            MoreThan,
            LessThan
        }

        protected override void Begin()
        {
            // If the target is playing, the stage waits for its end even when the current count
            // already matches.
            if (!Tutorials.IsPlaying(Target) && CheckCondition(Tutorials.PlayCount(Target))) {
                Complete();
                return;
            }

            Tutorials.OnEnd += OnTutorial;
        }

        protected override void End() {
            Tutorials.OnEnd -= OnTutorial;
        }

        /// <summary>
        /// Example: MoreThan with Count 2 passes for 3 and fails for 2; NotPlayed and Played ignore
        /// Count.
        /// </summary>
        bool CheckCondition(int _playCount) {
            var b = false;
            switch (Type) {
                case ConditionType.NotPlayed:
                    b = _playCount == 0;
                    break;
                case ConditionType.Played:
                    b = _playCount > 0;
                    break;
                case ConditionType.ExactValue:
                    b = _playCount == Count;
                    break;
                case ConditionType.MoreThan:
                    b = _playCount > Count;
                    break;
                case ConditionType.LessThan:
                    b = _playCount < Count;
                    break;
            }

            return b;
        }

        private void OnTutorial(Tutorial _tutorial, int _i) {

            if (_tutorial == Target && CheckCondition(_i))
                Complete();
        }
    }
}
