// Stand-in for the platform library NovelGeneralActivity: the activity framework, which keeps the inputs
// that the host hands in and runs an activity's processing steps one after another.
using System.Collections.Generic;
using NovelProtocolInterface;

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string stepName)
        {
            StepName = stepName;
        }

        public string StepName { get; }
    }

    public abstract class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;

        // 由宿主填入：[0] 投影数据管道，[1] 重建数据管道
        public List<object> Inputers { get; } = new List<object>();
        public INovelActivityDisplayWidget ActivityDisplayWidget => _ActivityDisplayWidget;
        public abstract string ActivityName { get; }

        public virtual int Init()
        {
            _currentProcessingStepIndex = 0;
            return 0;
        }

        public virtual void Uninit()
        {
        }

        public virtual bool ReadActivityParam(string strParamFolderPath)
        {
            return true;
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }

        // 执行当前步骤，然后进入下一步
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        public int RestartStep(int step, object value)
        {
            _currentProcessingStepIndex = step;
            return RunProcessingSteps();
        }

        // 从当前步骤执行到最后一步
        public int RunProcessingSteps()
        {
            int ret = 0;
            while (ret == 0 && _currentProcessingStepIndex < _activityProcessingStep.Count)
            {
                ret = DataProcessingStep();
            }
            return ret;
        }
    }
}
