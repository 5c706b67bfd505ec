// Stand-in for the Unity engine (UnityEngine.Rendering.CommandBuffer): headless; a named list of recorded
// commands that cameras hold; nothing is executed.
using System;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";

        /// <summary>Number of recorded commands.</summary>
        public int commandCount { get; private set; }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
            commandCount++;
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
        {
            commandCount++;
        }

        public void Clear()
        {
            commandCount = 0;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
