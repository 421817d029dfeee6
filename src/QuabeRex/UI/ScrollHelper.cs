using QuabeRex.Actions;
using UnityEngine;

namespace QuabeRex
{
    /// <summary>
    /// Holds the content of a scroll view: puts a page into it, keeps its position within
    /// elasticRect (the part of the content, in its own units from its bottom edge, that may be
    /// shown) and scrolls it by actions.
    /// </summary>
    public class ScrollHelper
    {
        private readonly ScrollRectWrapper _scrollRect;
        private readonly RectTransform _content;
        private GameObject _page;

        public Rect elasticRect;

        public ScrollHelper(ScrollRectWrapper scrollRect, RectTransform content)
        {
            _scrollRect = scrollRect;
            _content = content;
        }

        public Transform contentHolder
        {
            get { return _content; }
        }

        /// <summary>Puts the page into the content in place of the page put there before (which is destroyed), sized to
        /// it (and at its origin when resetPosition).</summary>
        public void SetContent(GameObject page, bool resetPosition)
        {
            if (_page != null && _page != page)
            {
                Object.Destroy(_page);
            }
            _page = page;
            page.transform.SetParent(_content, false);
            if (resetPosition)
            {
                page.transform.localPosition = Vector3.zero;
            }
            RectTransform rt = page.transform as RectTransform;
            if (rt != null)
            {
                _content.sizeDelta = rt.sizeDelta;
            }
        }

        /// <summary>The world position nearest to pos at which the view shows only elasticRect.</summary>
        public Vector3 GetCorrectedContentPos(Vector3 pos)
        {
            if (elasticRect.height <= 0 || _content.parent == null)
            {
                return pos;
            }
            Vector3 local = _content.parent.InverseTransformPoint(pos);
            Rect view = ((RectTransform)_scrollRect.transform).rect;
            float low = _content.rect.yMin + elasticRect.y;
            float high = low + elasticRect.height;
            float max = view.yMin - low;
            float min = view.yMax - high;
            local.y = min > max ? (min + max) / 2 : Mathf.Clamp(local.y, min, max);
            return _content.parent.TransformPoint(local);
        }

        /// <summary>Runs the moves on the content one after another; the user cannot scroll meanwhile when lockScroll.</summary>
        public void AutoScrollAction(bool lockScroll, params MTFiniteTimeAction[] moves)
        {
            _content.gameObject.StopAllActions();
            if (lockScroll)
            {
                _scrollRect.enabled = false;
            }
            _content.gameObject.RunActions(new MTSequence(moves), new MTCallFunc(() =>
            {
                if (_scrollRect != null)
                {
                    _scrollRect.enabled = true;
                }
            }));
        }
    }
}
