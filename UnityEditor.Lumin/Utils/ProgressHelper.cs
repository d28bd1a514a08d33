/*
 * Counts steps for the Editor progress bar. Reset sets the total and each Step advances one and
 * redraws, so after Reset(4) two Step calls show 0.5.
 */
namespace UnityEditor.Lumin.Utils
{
    /// The Editor's progress bar, a step at a time.
    class ProgressHelper
    {
        int _Steps;
        int _Step;

        public void Reset(int steps)
        {
            _Steps = steps;
            _Step = 0;
        }

        public void Step(string title, string info)
        {
            _Step++;
            Show(title, info);
        }

        public void Show(string title, string info)
        {
            EditorUtility.DisplayProgressBar(title, info, (float)_Step / _Steps);
        }
    }
}
