/*
 * Declares a named task run against a PostProcessorContext that reports progress as events
 * carrying a message and completion figure.
 */
using System;

namespace UnityEditor.Lumin.PostProcessor
{
    public interface IPostProcessorTask
    {
        void Execute(PostProcessorContext ctx);
        string Name { get; }
        event Action<IPostProcessorTask, ProgressUpdate> OnProgress;
    }

    public struct ProgressUpdate
    {
        public string Message;
        public float PercentComplete;
    }
}
