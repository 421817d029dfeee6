/*
 * Stacks the left-side map entries vertically, skipping the ones whose buttons are hidden. It
 * caches each button's parent in Start and repositions them in every LateUpdate. About every half
 * second it passes the visible count to the Facebook like entry.
 */
using UnityEngine;

/// <summary>
/// 布局关卡左侧的entry。
/// </summary>
public class UILayoutMapLeftIcons: MonoBehaviour {

    private RectTransform[] childEntries;

    [SerializeField]
    private RectTransform[] childButtons;

    [SerializeField] private float padding = -200;

    void Start()
    {
        childEntries = new RectTransform[childButtons.Length];

        for( int i = 0; i < childButtons.Length; i++ )
        {
            var button = childButtons[i];

            // Each button's parent must be a RectTransform, since it is the parent that gets
            // moved.
            childEntries[i] = button.parent as RectTransform;
        }
        // _optPassTime is 0 here, so this first layout does not update the Facebook entry.
        UpdatePosBaseVisibility();
    }


    private float _optPassTime = 0;

	void LateUpdate () {

        _optPassTime += Time.deltaTime;
        // LateUpdate runs after Update, so visibility changes made earlier in the frame are laid
        // out in the same frame.
        UpdatePosBaseVisibility();
    }

    /// <summary>
    /// 根据子节点的可见性排列其父节点的位置。
    /// </summary>
    private void UpdatePosBaseVisibility()
    {
        int viewIndex = 0;
        for( int i = 0; i < childButtons.Length; i++ )
        {
            var childButton = childButtons[i];

            if( childButton.gameObject.activeInHierarchy )
            {
                // With padding -200, the visible entries land at 0, -200, -400, and hidden ones
                // leave no gap.
                childEntries[i].anchoredPosition = new Vector2( 0f, padding * viewIndex );

                viewIndex++;
            }
        }

        if( _optPassTime > 0.5f )// 不用每一帧都修改
        {
            _optPassTime = 0;
            FacebookLikeEntry.Current.UpdateView(viewIndex);

        }

    }
}
