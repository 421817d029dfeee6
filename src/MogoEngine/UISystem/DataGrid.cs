/*
 * Lays rows out by item index: row i is placed i row-heights below the template, and Content's
 * height covers the whole list, so the scroll range matches the data even when only a few rows
 * exist. Setting Data runs Refresh, which creates or hides rows and forces a rebind. In loop mode
 * Update rebinds only when the first visible index changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MogoEngine.UISystem
{
    /// <summary>
    /// Shows a list in the scroll view on its object: one copy of the row template per item, laid
    /// out downward from the template, each given its item through IDataRender. With useLoopItems
    /// only the rows that fit in the view (plus one) exist, and they are moved and given new items
    /// as the list scrolls.
    /// </summary>
    public class DataGrid : MonoBehaviour
    {
        public bool useLoopItems;

        private GameObject _template;
        private Type _renderType;
        private IList _data;
        private readonly List<GameObject> _rows = new List<GameObject>();
        /// <summary>
        /// The first item index last bound; -1 forces the next Bind to redo every row.
        /// </summary>
        private int _first = -1;

        public object Data
        {
            get { return _data; }
            set
            {
                // A value that is not an IList becomes null: every row is hidden, Content's height
                // becomes 0 and nothing is bound.
                _data = value as IList;
                Refresh();
            }
        }

        /// <summary>
        /// Must be called before Data is set, because Refresh does nothing without a template. Rows
        /// that already exist keep their old template and render.
        /// </summary>
        public void SetItemRender(GameObject template, Type renderType)
        {
            _template = template;
            _renderType = renderType;
        }

        public void ResetScrollPosition(bool toTop)
        {
            ScrollRect scroll = GetComponent<ScrollRect>();
            if (scroll != null)
            {
                scroll.verticalNormalizedPosition = toTop ? 1 : 0;
            }
            // Clearing _first makes the next Bind redo the rows. Outside loop mode Bind runs only
            // from Refresh.
            _first = -1;
        }

        private RectTransform Content
        {
            get { return _template.transform.parent as RectTransform; }
        }

        private float RowHeight
        {
            // The minimum of 1 keeps the divisions in Refresh and Bind off zero.
            get { return Mathf.Max(1, ((RectTransform)_template.transform).rect.height); }
        }

        private void Refresh()
        {
            if (_template == null)
            {
                return;
            }
            int count = _data != null ? _data.Count : 0;
            int rows = count;
            if (useLoopItems)
            {
                RectTransform view = (RectTransform)transform;
                // One extra row covers a partly visible row at each edge. Example: a view 500 high
                // with rows 100 high gives 6 rows, but only 3 if the list has 3 items.
                rows = Mathf.Min(count, Mathf.CeilToInt(view.rect.height / RowHeight) + 1);
            }
            // Rows are only ever added; extra rows are deactivated, not destroyed, and reused when
            // the list grows.
            while (_rows.Count < rows)
            {
                GameObject row = Instantiate(_template, _template.transform.parent, false);
                if (_renderType != null && row.GetComponent(_renderType) == null)
                {
                    row.AddComponent(_renderType);
                }
                _rows.Add(row);
            }
            for (int i = 0; i < _rows.Count; i++)
            {
                _rows[i].SetActive(i < rows);
            }
            if (Content != null)
            {
                // The height is for all items, not only the live rows, so the scrollbar spans the
                // whole list.
                Content.sizeDelta = new Vector2(Content.sizeDelta.x, count * RowHeight);
            }
            _first = -1;
            Bind();
        }

        void Update()
        {
            if (useLoopItems && _data != null)
            {
                Bind();
            }
        }

        /// <summary>Gives each live row its item, starting at the first item scrolled into view.</summary>
        private void Bind()
        {
            if (_data == null || Content == null)
            {
                return;
            }
            // Example: rows 100 high, content scrolled 350, 20 items and 6 rows give first = 3, so
            // the rows show items 3 to 8. The upper clamp stops the last row at the last item.
            int first = useLoopItems ? Mathf.Clamp(Mathf.FloorToInt(Content.anchoredPosition.y / RowHeight), 0, Mathf.Max(0, _data.Count - _rows.Count)) : 0;
            if (first == _first)
            {
                return;
            }
            _first = first;
            Vector2 origin = ((RectTransform)_template.transform).anchoredPosition;
            for (int i = 0; i < _rows.Count && first + i < _data.Count; i++)
            {
                GameObject row = _rows[i];
                ((RectTransform)row.transform).anchoredPosition = origin - new Vector2(0, (first + i) * RowHeight);
                // Rows whose render type is missing or does not implement IDataRender are only
                // moved, not given data.
                IDataRender render = _renderType != null ? row.GetComponent(_renderType) as IDataRender : null;
                if (render != null)
                {
                    render.OnSetData(_data[first + i]);
                }
            }
        }
    }
}
