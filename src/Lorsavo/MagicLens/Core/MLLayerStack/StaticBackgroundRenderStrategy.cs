/*
 * Renders each pushed layer over a frozen snapshot of the layer below instead of rendering both
 * live. On push, a grab command buffer on the lower layer's last camera copies its finished frame
 * into a pooled render texture. A frame later a coroutine removes the grab, stops the lower layer
 * rendering, and adds a draw buffer that blits the snapshot before opaque geometry on the new
 * layer's first camera. Initialize must run before PushLayer, since it creates the blit material
 * and the pool. A screen change rebuilds the pool at the new size and grabs every snapshot again,
 * bottom to top.
 */
using System.Collections;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{

    public class StaticBackgroundRenderStrategy : IRenderStrategy
    {

        private IUnityProvider unityProvider;
        /// <summary>
        /// Gets one entry per PushLayer call, even when fromLayer is null, so each PopLayer pops
        /// the record of the matching push; pops must come in reverse push order.
        /// </summary>
        private Stack<RenderStrategyDataStatic> staticBackgroundStack;
        private ObjectPool<RenderStrategyDataStatic> staticBackgroundPool;
        private Material blitMaterial;
        private const float BackgroundAlpha = 0.8f;

        /// <summary>
        /// Both command buffers capture the texture passed in at construction, so a record stays
        /// bound to that one texture for its whole life.
        /// </summary>
        private class RenderStrategyDataStatic
        {

            public RenderTexture renderTexture;
            public CommandBuffer drawBackgroundBuffer;
            public CommandBuffer grabBuffer;
            public IMLLayer layerBelow;
            public IMLLayer layerCurrent;

            public RenderStrategyDataStatic(RenderTexture rt, Material blitMaterial)
            {
                this.renderTexture = rt;

                drawBackgroundBuffer = new CommandBuffer();
                drawBackgroundBuffer.name = "DrawBackgroundBuffer";
                drawBackgroundBuffer.Blit(rt, BuiltinRenderTextureType.CameraTarget, blitMaterial);

                grabBuffer = new CommandBuffer();
                grabBuffer.name = "GrabBuffer";
                grabBuffer.Blit(BuiltinRenderTextureType.CameraTarget, renderTexture);
            }

            public void Destroy()
            {
                renderTexture.Release();
                Object.Destroy(renderTexture);
                drawBackgroundBuffer.Clear();
                grabBuffer.Clear();
            }
        }

        public StaticBackgroundRenderStrategy(IUnityProvider unityProvider)
        {
            this.unityProvider = unityProvider;
            staticBackgroundStack = new Stack<RenderStrategyDataStatic>();
        }

        public void Initialize()
        {
            CreateBlitMaterial();
            CreateObjectPoolForScreen();
        }

        public void PushLayer(IMLLayer fromLayer, IMLLayer toLayer)
        {
            RenderStrategyDataStatic staticBackground = CreateStaticBackgroundData(fromLayer, toLayer);

            if (fromLayer != null)
            {
                // AfterEverything makes the grab copy the lower layer's final image from its last
                // camera.
                fromLayer.LastCamera.AddCommandBuffer(CameraEvent.AfterEverything, staticBackground.grabBuffer);
                unityProvider.StartCoroutine(ApplyBackgroundAsync(fromLayer, toLayer, staticBackground));
            }
        }

        IEnumerator ApplyBackgroundAsync(IMLLayer fromLayer, IMLLayer toLayer, RenderStrategyDataStatic staticBackground)
        {
            yield return null;
            //wait for one frame to make sure that se got the correct screen from the previous layer.

            fromLayer.LastCamera.RemoveCommandBuffer(CameraEvent.AfterEverything, staticBackground.grabBuffer);

            // Disabled only after the grab frame has run, so the snapshot already holds the lower
            // layer's image.
            fromLayer.DisableRendering(true);

            // set background and
            toLayer.SetBackground(staticBackground.renderTexture, BackgroundAlpha, Color.white);

            // that will draw the background
            toLayer.FirstCamera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, staticBackground.drawBackgroundBuffer);
        }

        public void PopLayer(IMLLayer fromLayer, IMLLayer toLayer)
        {
            // The newest record belongs to fromLayer, the layer being removed, so its draw buffer
            // is taken off that layer's first camera and the record goes back to the pool for
            // later pushes.
            RenderStrategyDataStatic curRenderStrategyDataStatic = staticBackgroundStack.Pop();

            fromLayer.FirstCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, curRenderStrategyDataStatic.drawBackgroundBuffer);

            staticBackgroundPool.Insert(curRenderStrategyDataStatic);

            // toLayer is null when the bottom layer is popped; otherwise the layer below goes back
            // to live rendering.
            if (toLayer != null)
            {
                toLayer.EnableRendering();
            }
        }

        public void ScreenChanged()
        {
            CreateObjectPoolForScreen();

            unityProvider.StartCoroutine(UpdateBackground());
        }

        private RenderStrategyDataStatic CreateStaticBackgroundData(IMLLayer fromLayer, IMLLayer toLayer)
        {
            RenderStrategyDataStatic staticBackground = staticBackgroundPool.GetObject();
            staticBackgroundStack.Push(staticBackground);

            staticBackground.layerBelow = fromLayer;
            staticBackground.layerCurrent = toLayer;

            return staticBackground;
        }

        private IEnumerator UpdateBackground()
        {
            // Copying a Stack enumerates top to bottom, so Reverse gives bottom-first order: with
            // A, B, C pushed, records (null,A), (A,B), (B,C) are replayed in that order, a frame
            // apart.
            List<RenderStrategyDataStatic> previousStaticBackgrounds = new List<RenderStrategyDataStatic>(staticBackgroundStack);
            previousStaticBackgrounds.Reverse();

            staticBackgroundStack.Clear();

            foreach (RenderStrategyDataStatic oldStaticBackground in previousStaticBackgrounds)
            {
                IMLLayer fromLayer = oldStaticBackground.layerBelow;
                IMLLayer toLayer = oldStaticBackground.layerCurrent;

                toLayer.FirstCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, oldStaticBackground.drawBackgroundBuffer);
                // Frees the texture sized for the old screen; this record is not returned to the
                // new pool.
                oldStaticBackground.Destroy();

                if (fromLayer != null)
                {
                    fromLayer.EnableRendering();
                }

                // Takes a fresh record from the new pool and pushes it onto the cleared stack.
                PushLayer(fromLayer, toLayer);
                yield return null;
            }
        }

        private void CreateBlitMaterial()
        {
            blitMaterial = new Material(Shader.Find("Hidden/CommandBufferBlitFix"));
        }

        private void CreateObjectPoolForScreen()
        {
            if (staticBackgroundPool != null)
            {
                // Pooled records hold textures of the old screen size, so they are destroyed
                // before the pool is replaced.
                staticBackgroundPool.Clear(delegate (RenderStrategyDataStatic staticBackground)
                {
                    staticBackground.Destroy();
                });
            }

            staticBackgroundPool = new ObjectPool<RenderStrategyDataStatic>(() =>
            {
                // Screen size is read when the pool creates a record; the texture has no depth
                // buffer.
                return new RenderStrategyDataStatic(new RenderTexture(Screen.width, Screen.height, 0), blitMaterial);
            });
        }

    }

}
