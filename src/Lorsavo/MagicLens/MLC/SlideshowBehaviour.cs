/*
 * Unity layer behaviour that only carries scene references for a slideshow view. Each reference is
 * a private serialized field, assigned in the Inspector, and exposed through a read-only property.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
  public class SlideshowBehaviour : MLLayerBaseBehaviour
  {
    public RawImage BackgroundImage => backgroundImage;
    /// <summary>
    /// SerializeField lets Unity store a private field and show it in the Inspector; each property
    /// returns null until a reference is assigned there.
    /// </summary>
    [SerializeField]
    private RawImage backgroundImage;
    
    public ProjectionTransition Transition => transition;
    [SerializeField]
    private ProjectionTransition transition;
    
    public Transform ContentParent => contentParent;
    [SerializeField]
    private Transform contentParent;
    
    public Lorsavo.MagicLens.Core.UI.SnapScrollRect SnapScrollRect => snapScrollRect;
    [SerializeField]
    private Lorsavo.MagicLens.Core.UI.SnapScrollRect snapScrollRect;
    
    public GameObject TemplatePageIncomplete => templatePageIncomplete;
    [SerializeField]
    private GameObject templatePageIncomplete;
    
    public CameraZoomBehaviour CameraZoomBehaviour => cameraZoomBehaviour;
    [SerializeField]
    private CameraZoomBehaviour cameraZoomBehaviour;
    
    public Sprite SpriteMaskVideo => spriteMaskVideo;
    [SerializeField]
    private Sprite spriteMaskVideo;
    
    public ToggleInputOnClick ToggleInputOnClick => toggleInputOnClick;
    [SerializeField]
    private ToggleInputOnClick toggleInputOnClick;
    
    public GraphicColorTransition FullscreenColorTransition => fullscreenColorTransition;
    [SerializeField]
    private GraphicColorTransition fullscreenColorTransition;
  }
}
