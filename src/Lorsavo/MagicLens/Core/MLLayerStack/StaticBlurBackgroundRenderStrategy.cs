/*
 * Gives each pushed layer a background captured from the layer below it, with a small blurred copy
 * handed to the new layer. Initialize must run first, building the materials, a square mipmapped
 * work texture and a pool of per-layer records. PushLayer puts a pooled record on a stack that
 * mirrors the layer stack, grabs the lower layer's final camera image into it, and one frame later
 * blurs it and attaches it to the upper layer; PopLayer undoes this from the top. ScreenChanged
 * rebuilds the pool at the new screen size and re-pushes every record from bottom to top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using LayerStackArgs = Lorsavo.MagicLens.Core.MLLayerStack.MLLayerStack.LayerStackArgs;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	public class StaticBlurBackgroundRenderStrategy : IRenderStrategy
	{
		private const int BlurTextureSize = 32;

		private const float BlurKernelSize = 0.9f;

		private const float BackgroundAlpha = 0.5f;

		#region Fields

		private readonly IUnityProvider unityProvider;

		private Stack<RenderStrategyDataBlur> staticBackgroundStack;

		private ObjectPool<RenderStrategyDataBlur> staticBackgroundPool;

		private RenderTexture mipmapBlurTexture;

		private Material blurMaterial;

		private Material blitMaterial;

		#endregion

		#region Construction

		public StaticBlurBackgroundRenderStrategy(IUnityProvider unityProvider)
		{
			this.unityProvider = unityProvider;
			staticBackgroundStack = new Stack<RenderStrategyDataBlur>();
		}

		public void Initialize()
		{
			// The blit material must exist before the pool builds its first record, since each
			// record's draw buffer is created with it.
			CreateBlitMaterial();
			CreateBlurEffect();
			CreateObjectPoolForScreen ();
		}

		#endregion

		#region Implementation of IRenderStrategy

		public void PushLayer(IMLLayer fromLayer, IMLLayer toLayer)
		{
			RenderStrategyDataBlur layerPushData = CreateStaticBackgroundData(fromLayer, toLayer);

			if (fromLayer != null)
			{
				// A layer pushed with no layer below gets a record but no grab or blur.
				fromLayer.LastCamera.AddCommandBuffer(CameraEvent.AfterEverything, layerPushData.grabBuffer);
				unityProvider.StartCoroutine(ApplyBlurAsync(fromLayer, toLayer, layerPushData));
			}

			// The handler removes itself after one fade-in, so each push disables the lower layer
			// once.
			toLayer.FadeInEndEvent += HandleLayerFadeInEvent;
		}

		public void PopLayer(IMLLayer fromLayer, IMLLayer toLayer)
		{
            // Each pop must match an earlier push, since Stack.Pop throws on an empty stack. The
            // popped layer was toLayer when it was pushed, so its first camera carries this
            // record's draw buffer.
            RenderStrategyDataBlur layerPopData = staticBackgroundStack.Pop();

            fromLayer.FirstCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, layerPopData.drawBackgroundBuffer);

            staticBackgroundPool.Insert(layerPopData);

            if (toLayer != null)
            {
                layerPopData = staticBackgroundStack.Peek();

                toLayer.EnableRendering();
            }
        }

		public void ScreenChanged()
		{
			CreateObjectPoolForScreen ();
			unityProvider.StartCoroutine(UpdateBackground());
		}

		#endregion

		#region Private members

		private RenderStrategyDataBlur CreateStaticBackgroundData(IMLLayer fromLayer, IMLLayer toLayer)
		{
			RenderStrategyDataBlur staticBackground = staticBackgroundPool.GetObject();
			staticBackgroundStack.Push(staticBackground);

			staticBackground.layerBelow = fromLayer;
			staticBackground.layerCurrent = toLayer;

			return staticBackground;
		}

		private IEnumerator ApplyBlurAsync(IMLLayer fromLayer, IMLLayer toLayer, RenderStrategyDataBlur layerPushData)
		{
			// Waiting one frame lets the grab buffer copy the lower layer's image once; removing
			// it afterwards stops the copy from repeating every frame.
			yield return null;

			fromLayer.LastCamera.RemoveCommandBuffer(CameraEvent.AfterEverything, layerPushData.grabBuffer);

			BlurEffect(layerPushData.renderTexture, layerPushData.blurredTexture);

			toLayer.SetBackground(layerPushData.blurredTexture, BackgroundAlpha, Color.white);

			toLayer.FirstCamera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, layerPushData.drawBackgroundBuffer);
		}

		private IEnumerator UpdateBackground()
		{
			// A stack enumerates top first, so reversing gives bottom-to-top order and the
			// re-pushes rebuild the stack in its former order.
			List<RenderStrategyDataBlur> previousStaticBackgrounds = new List<RenderStrategyDataBlur>(staticBackgroundStack);
			previousStaticBackgrounds.Reverse();

			staticBackgroundStack.Clear();

			foreach (RenderStrategyDataBlur oldStaticBackground in previousStaticBackgrounds)
			{
				IMLLayer fromLayer = oldStaticBackground.layerBelow;
				IMLLayer toLayer = oldStaticBackground.layerCurrent;

				//Clear StaticBackgrounds from layers (no clear method in CommandBuffer)
				toLayer.FirstCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, oldStaticBackground.drawBackgroundBuffer);
				// Destroyed records are not returned to the pool; PushLayer takes one from the
				// pool built for the current screen size.
				oldStaticBackground.Destroy();
				if (fromLayer != null)
				{
					fromLayer.EnableRendering();
				}

				//Recreate render data
				PushLayer(fromLayer, toLayer);

				yield return null;
				// After one frame the grab has run, so the lower layer is hidden again as it was
				// after its fade-in.
				if (fromLayer != null)
				{
					fromLayer.DisableRendering(true);
				}
			}
		}

		private void CreateBlitMaterial()
		{
			blitMaterial = new Material(Shader.Find("Hidden/CommandBufferBlitFix"));
		}

		private void BlurEffect(RenderTexture staticBackgroundTexture, RenderTexture blurredTexture)
		{
			// Copies the screen-size capture into the square texture, whose mips are generated
			// automatically; with trilinear filtering the blits into the 32 by 32 target sample
			// from the smaller mip levels.
			Graphics.Blit(staticBackgroundTexture, mipmapBlurTexture);

			RenderTexture tempTexture = RenderTexture.GetTemporary(blurredTexture.width, blurredTexture.height, 0, blurredTexture.format);

			blurMaterial.SetVector("_Parameter", new Vector4(BlurKernelSize, -BlurKernelSize, 0.0f, 0.0f));
			mipmapBlurTexture.filterMode = FilterMode.Trilinear;
			// Three shader passes run in order: source to blurred, blurred to a temporary texture
			// of the same size and format, then back, so the result ends in blurredTexture.
			Graphics.Blit(mipmapBlurTexture, blurredTexture, blurMaterial, 0);
			Graphics.Blit(blurredTexture, tempTexture, blurMaterial, 1);
			Graphics.Blit(tempTexture, blurredTexture, blurMaterial, 2);

			RenderTexture.ReleaseTemporary(tempTexture);
		}

		private void CreateObjectPoolForScreen()
		{
			if (staticBackgroundPool != null)
			{
				// Pooled records are destroyed to free their textures; records on the stack are
				// not in the pool and are not touched here.
				staticBackgroundPool.Clear((staticBackground) =>
				{
					staticBackground.Destroy();
				});
			}

			staticBackgroundPool = new ObjectPool<RenderStrategyDataBlur>(() => new RenderStrategyDataBlur(new RenderTexture(Screen.width, Screen.height, 0), blitMaterial));
		}

		private void CreateBlurEffect()
		{
			int width = Screen.width;
			int height = Screen.height;

			int maxWidthOrHeight = Mathf.Max(width, height);
			// For a 1920 by 1080 screen the larger side, 1920, rounds to 2048; for 1280 by 720,
			// 1280 rounds to 1024.
			int squareSize = Mathf.ClosestPowerOfTwo(maxWidthOrHeight);

			mipmapBlurTexture = new RenderTexture(squareSize, squareSize, 0);
			mipmapBlurTexture.autoGenerateMips = true;
			mipmapBlurTexture.useMipMap = true;
			mipmapBlurTexture.filterMode = FilterMode.Bilinear;

			blurMaterial = new Material(Shader.Find("LayerBlur"));
		}

		private void HandleLayerFadeInEvent(object sender, LayerStackArgs e)
		{
            //Without this extra disabling the 3d objects would be visible for 1 frame.
            IMLLayer layerToDisable = staticBackgroundStack.Peek().layerBelow;
            if (layerToDisable != null)
            {
                layerToDisable.DisableRendering(true);
            }
            e.Layer.FadeInEndEvent -= HandleLayerFadeInEvent;
		}

		private class RenderStrategyDataBlur
		{
			public RenderTexture renderTexture;
			public CommandBuffer drawBackgroundBuffer;
			public CommandBuffer grabBuffer;
			public IMLLayer layerBelow;
			public IMLLayer layerCurrent;

			public RenderTexture blurredTexture;

			public RenderStrategyDataBlur(RenderTexture rt, Material blitMaterial)
			{
				renderTexture = rt;

				blurredTexture = new RenderTexture(BlurTextureSize, BlurTextureSize, 0);

				drawBackgroundBuffer = new CommandBuffer();
				drawBackgroundBuffer.name = "DrawBackgroundBuffer";
				// The draw buffer blits the full-size capture onto the camera target, while the
				// grab buffer below copies the other way, from the camera target into the capture.
				drawBackgroundBuffer.Blit(renderTexture, new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget), blitMaterial);

				grabBuffer = new CommandBuffer();
				grabBuffer.name = "GrabBuffer";
				grabBuffer.Blit(new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget), new RenderTargetIdentifier(renderTexture));
			}

			public void Destroy()
			{
				renderTexture.Release();
				UnityEngine.Object.Destroy(renderTexture);
				blurredTexture.Release();
				UnityEngine.Object.Destroy(blurredTexture);

				drawBackgroundBuffer.Clear();
				grabBuffer.Clear();
			}
		}
		#endregion
	}
}
