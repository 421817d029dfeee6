/*
 * Keeps the ordered list of LEGenElimElemModel entries and maps it onto an MTJSONObject list by
 * index. Both directions reuse existing objects, so serializing into an earlier list rewrites only
 * the managed keys of each entry dict.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenElimModel
	{
		private List<LEGenElimElemModel> _elements;

		public LEGenElimModel(LEGenElimElemModel[] elements = null)
		{
			if (elements != null) {
				_elements = new List<LEGenElimElemModel>(elements);
			}
			else {
				_elements = new List<LEGenElimElemModel>();
			}
		}

		public int elementCount
		{
			get {
				return _elements.Count;
			}
		}

		public LEGenElimElemModel GetElementAt(int index)
		{
			if (index >= 0 && index < _elements.Count) {
				return _elements[index];
			}

			return null;
		}

		public void AddElement(LEGenElimElemModel element)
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
					_elements.Add(new LEGenElimElemModel());
				}

				_elements[i].Deserialize(list[i]);
			}

			// Elements past the JSON length are dropped; for example, 4 elements and 2 entries
			// removes indexes 2 and 3, and an empty list clears them all.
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
				LEGenElimElemModel elem = _elements[i];
				// Existing entry dicts are updated in place, and new ones are created only past
				// the list's current length.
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
