/*
 * Keeps the ordered list of LEGenKeepElemModel entries and mirrors it onto an MTJSONObject list by
 * index. Both directions reuse existing objects, so serializing into a previous list only rewrites
 * the managed keys of each entry dict.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenKeepModel
	{
		private List<LEGenKeepElemModel> _elements;

		public LEGenKeepModel(LEGenKeepElemModel[] elements = null)
		{
			if (elements != null) {
				_elements = new List<LEGenKeepElemModel>(elements);
			}
			else {
				_elements = new List<LEGenKeepElemModel>();
			}
		}

		public int elementCount
		{
			get {
				return _elements.Count;
			}
		}

		public LEGenKeepElemModel GetElementAt(int index)
		{
			if (index >= 0 && index < _elements.Count) {
				return _elements[index];
			}

			return null;
		}

		public void AddElement(LEGenKeepElemModel element)
		{
			_elements.Add(element);
		}

		public void RemoveElementAt(int index)
		{
			_elements.RemoveAt(index);
		}

		public void Deserialize(MTJSONObject data)
		{
			List<MTJSONObject> list = data.list;
			for (int i = 0, count = list.Count; i < count; i++) {
				if (i >= _elements.Count) {
					_elements.Add(new LEGenKeepElemModel());
				}

				_elements[i].Deserialize(list[i]);
			}

			// Extra trailing elements are removed; for example, 3 elements and 1 entry drops
			// indexes 1 and 2, and an empty list clears them all.
			if (_elements.Count > list.Count) {
				_elements.RemoveRange(list.Count, _elements.Count - list.Count);
			}
		}

		public MTJSONObject Serialize(MTJSONObject data = null)
		{
			if (data == null) {
				data = MTJSONObject.CreateList();
			}

			List<MTJSONObject> list = data.list;
			for (int i = 0, count = _elements.Count; i < count; i++) {
				LEGenKeepElemModel elem = _elements[i];
				// Matching entry dicts are rewritten in place, and new dicts are made only past
				// the current list length.
				if (i < list.Count) {
					elem.Serialize(list[i]);
				}
				else {
					list.Add(elem.Serialize(null));
				}
			}

			if (list.Count > _elements.Count) {
				list.RemoveRange(_elements.Count, list.Count - _elements.Count);
			}

			return data;
		}
	}
}
