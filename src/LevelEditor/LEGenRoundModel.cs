/*
 * Keeps an ordered list of element models for the round condition and maps it to and from a JSON
 * list. Both directions reuse existing objects by position, add new ones for extra entries and
 * trim the tail. Where positions still match, model objects and any extra keys in JSON items are
 * kept.
 */
using QuabeRex.Utils;
using System.Collections.Generic;

namespace LevelEditor
{
    public class LEGenRoundModel
    {
        private List<LEGenRoundElemModel> _elements;

        // public

        public LEGenRoundModel(LEGenRoundElemModel[] elements = null)
        {
            // The list is a new copy of the array, but it holds the same element objects.
            if (elements != null)
            {
                _elements = new List<LEGenRoundElemModel>(elements);
            }
            else
            {
                _elements = new List<LEGenRoundElemModel>();
            }
        }

        public int elementCount
        {
            get { return _elements.Count; }
        }

        public LEGenRoundElemModel GetElementAt(int index)
        {
            // An out-of-range index returns null instead of throwing.
            if (index >= 0 && index < _elements.Count)
            {
                return _elements[index];
            }
            return null;
        }

        public void AddElement(LEGenRoundElemModel element)
        {
            _elements.Add(element);
        }

        public void RemoveElementAt(int index)
        {
            // The index must be in range; unlike GetElementAt, nothing is checked here.
            _elements.RemoveAt(index);
        }

        // json

        public void Deserialize(MTJSONObject data)
        {
            // data must be a list node. Example: with 3 models and a 2-item list, models 0 and 1
            // re-read their items and model 2 is removed.
            var list = data.list;

            // create items
            for (int i = 0, imax = list.Count; i < imax; ++i)
            {
                if (i >= _elements.Count)
                {
                    _elements.Add(new LEGenRoundElemModel());
                }

                _elements[i].Deserialize(list[i]);
            }

            // remove items
            if (_elements.Count > list.Count)
            {
                _elements.RemoveRange(list.Count, _elements.Count - list.Count);
            }
        }

        public MTJSONObject Serialize(MTJSONObject data = null)
        {
            if (data == null)
            {
                data = MTJSONObject.CreateList();
            }

            var list = data.list;

            // create items
            for (int i = 0, imax = _elements.Count; i < imax; ++i)
            {
                var parser = _elements[i];
                // Existing item nodes are updated in place. For example, 2 models written into a
                // 4-item list update items 0 and 1, and items 2 and 3 are removed.
                if (i < list.Count)
                {
                    parser.Serialize(list[i]);
                }
                else
                {
                    list.Add(parser.Serialize());
                }
            }

            // remove items
            if (list.Count > _elements.Count)
            {
                list.RemoveRange(_elements.Count, list.Count - _elements.Count);
            }

            return data;
        }
    }
}
