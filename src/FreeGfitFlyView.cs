/*
 * Moves a flyer carrying a gift across the screen from right to left in a loop, and opens the free
 * gift box when it is clicked. Awake sets its start point in screen pixels. The main camera
 * converts that point to world space whenever the flyer is reset, which happens on enable and
 * again each time the flyer passes the left edge.
 */
using UnityEngine;
using Spine.Unity;
using QuabeRex;

public class FreeGfitFlyView : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation _anim;
    [SerializeField]
    private Transform _giftBoxTrans;

    /// <summary>
    /// World units per second along x; Update subtracts it, so positive values move left.
    /// </summary>
    public float xSpeed = 1.4f;
    //y匀速下降
    public float ySpeed = -0.2f;

    //屏幕上的参照
    Vector2 StartScreenPos = new Vector2(1024f, 2048f);

    //透明飞机的尺寸
    public float planeHeight = 300;
    /// <summary>
    /// Plane size in screen pixels, used to place the start point off the right edge and to decide
    /// when the flyer has left on the left.
    /// </summary>
    public float planeWeight = 250;

    #region MonoBehaiour
    private void Awake()
    {
        ModelBinder.BindProp(ModelPropKey.OnGotFreeGift.ToString(), OnGotFreeGift);
        // Replaces the field default: half a plane width past the right edge, at two thirds of the
        // screen height minus the plane height. A 1080x1920 screen gives (1205, 980), and the
        // height part uses integer division.
        StartScreenPos = new Vector2(Screen.width + planeWeight / 2, Screen.height * 2 / 3 - planeHeight);
    }

    private void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.OnGotFreeGift.ToString(), OnGotFreeGift);
    }

    private void OnEnable()
    {
        ResetPos();
    }

    private void Update()
    {
        float dx = xSpeed * Time.deltaTime;
        float dy = ySpeed * Time.deltaTime;
        // Scaled by Time.deltaTime, so the speeds are per second and pause when timeScale is zero.
        transform.position = new Vector3(transform.position.x - dx, transform.position.y - dy, transform.position.z);

        // Once the screen x is more than half a plane width past the left edge, the flyer jumps
        // back to the start point.
        if (Camera.main.WorldToScreenPoint(transform.position).x < -planeWeight * 0.5f)
        {
            ResetPos();
        }

    }

    #endregion

    #region Private
    public void ResetPos()
    {
        var startPos = Camera.main.ScreenToWorldPoint(StartScreenPos);
        transform.position = new Vector3(startPos.x, startPos.y, 0);
    }

    public void ResetAnim()
    {
        if (gameObject.activeSelf)
        {
            _anim.Reset();
            _anim.state.SetAnimation(0, "feixing1", true);
        }
    }

    public void OnClick()
    {
        // Clicks are ignored while any box overlay is up; otherwise the flyer switches animation
        // and the gift box opens with the flyer's gift position as its start point.
        if (!UIBoxOverlay.HasBox())
        {
            _anim.state.SetAnimation(0, "feixing2", true);
            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.MapGift, (Vector2)_giftBoxTrans.position));
        }
    }

    public void OnGotFreeGift(object changeValue)
    {
        if (!MapController.current.currZone.IsInstanceZone)
        {

        }
    }
    #endregion
}
