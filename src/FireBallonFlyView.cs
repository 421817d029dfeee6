/*
 * View for the balloon and house Spine animations, with a click area that follows a marker
 * transform every frame. Callers can hide the click area or the animations, move both renderers to
 * a sorting layer above the UI and later restore them, read the house and balloon-top positions,
 * and apply skins from the user's balloon data. ChangeLayerToBehaveUI has to run before
 * ResetLayer, because only it records the layer name that ResetLayer puts back.
 */
using UnityEngine;
using Spine.Unity;
using QuabeRex;

public class FireBallonFlyView : MonoBehaviour
{
    [SerializeField]
    private Transform _clickArea;
    [SerializeField]
    private Transform _clickAreaPos;
    [SerializeField]
    private SkeletonAnimation _balloonAnim;
    [SerializeField]
    private SkeletonAnimation _houseAnim;
    [SerializeField]
    private Transform _topTrans;

    /// <summary>
    /// Sorting layer of the balloon renderer, saved by ChangeLayerToBehaveUI; ResetLayer applies it
    /// to both renderers, and it stays null until a balloon renderer is found.
    /// </summary>
    private string _orginLayerName;

    #region MonoBehaiour
    private void Update()
    {
        // The null checks let the view run without a click area; otherwise the area snaps to the
        // marker each frame, so it follows the marker if the marker moves.
        if (null != _clickArea && null != _clickAreaPos)
        {
            _clickArea.transform.position = _clickAreaPos.position;
        }
    }
    #endregion

    #region Public
    public void SetClickAreaVisible(bool isVisible)
    {
        _clickArea.gameObject.SetActive(isVisible);
    }

    public void SetAnimVisible(bool isVisible)
    {
        _balloonAnim.gameObject.SetActive(isVisible);
        _houseAnim.gameObject.SetActive(isVisible);
    }

    public void ChangeLayerToBehaveUI()
    {
        string aboveUILayer = "EffectAboveUI";

        var balloonSkeleton = _balloonAnim.GetComponentInChildren<SkeletonRenderer>();
        if (balloonSkeleton != null)
        {
            // GetComponentInChildren also checks the object itself, so a renderer on the
            // skeleton's own object is found first.
            var balloonRenderer = balloonSkeleton.gameObject.GetComponentInChildren<Renderer>();
            if (balloonRenderer != null)
            {
                // Only the balloon's layer is recorded, and ResetLayer puts this same name on the
                // house as well.
                _orginLayerName = balloonRenderer.sortingLayerName;
                balloonRenderer.sortingLayerName = aboveUILayer;
            }
        }

        var houseSkeleton = _houseAnim.GetComponentInChildren<SkeletonRenderer>();
        if (houseSkeleton != null)
        {
            var houseRenderer = houseSkeleton.gameObject.GetComponentInChildren<Renderer>();
            if (houseRenderer != null)
            {
                houseRenderer.sortingLayerName = aboveUILayer;
            }
        }
    }

    public Vector3 GetAnimPos()
    {
        return _houseAnim.transform.position;
    }

    public void ResetLayer()
    {
        var balloonSkeleton = _balloonAnim.GetComponentInChildren<SkeletonRenderer>();
        if (balloonSkeleton != null)
        {
            var balloonRenderer = balloonSkeleton.gameObject.GetComponentInChildren<Renderer>();
            if (balloonRenderer != null)
            {
                balloonRenderer.sortingLayerName = _orginLayerName;
            }
        }

        var houseSkeleton = _houseAnim.GetComponentInChildren<SkeletonRenderer>();
        if (houseSkeleton != null)
        {
            var houseRenderer = houseSkeleton.gameObject.GetComponentInChildren<Renderer>();
            if (houseRenderer != null)
            {
                houseRenderer.sortingLayerName = _orginLayerName;
            }
        }
    }

    public void UpdateSkinDisplay()
    {
        var balloon = QuabeRex.Singleton<GameManager>.Instance.User.Balloon;
        // Skin names are a fixed prefix followed by the id from the user's balloon data, so id 3
        // gives the prefix plus "3"; each such name has to exist in the skeleton data.
        _balloonAnim.skeleton.SetSkin("qiqiu" + balloon.BalloonId);
        _houseAnim.skeleton.SetSkin("fangzi" + balloon.HouseId);
    }

    public Vector3 GetBalloonTopPos()
    {
        return _topTrans.transform.position;
    }
    #endregion
}
