/*
 * Base for stages that wait on a condition; each one counts 1 toward cost.
 */
namespace Mimenia.SDK.Tutorial {


    public abstract class TutorialCondition : TutorialStage
    {

        public override int GetCost()
        {
            return 1;
        }

    }
}
