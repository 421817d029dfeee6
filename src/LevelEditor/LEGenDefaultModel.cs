/*
 * Holds an ordered list of LEGenDefaultElemModel entries and maps it to and from an MTJSONObject
 * list, with element i matching list entry i. Deserialize and Serialize both reuse existing
 * objects in place, then grow or trim so the two counts end up equal.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenDefaultModel
	{
		private List<LEGenDefaultElemModel> _elements;

		public LEGenDefaultModel(LEGenDefaultElemModel[] elements = null)
		{
			if (elements != null) {
				_elements = new List<LEGenDefaultElemModel>(elements);
			}
			else {
				_elements = new List<LEGenDefaultElemModel>();
			}
		}

		public int elementCount
		{
			get {
				return _elements.Count;
			}
		}

		public LEGenDefaultElemModel GetElementAt(int index)
		{
			// Out-of-range indexes, negatives included, give null instead of throwing;
			// RemoveElementAt below has no such check.
			if (index >= 0 && index < _elements.Count) {
				return _elements[index];
			}

			return null;
		}

		public void AddElement(LEGenDefaultElemModel element)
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
				// Elements are reused by position, and fresh ones are appended only when the JSON
				// list is longer; for example, 2 elements and 3 entries adds one.
				if (i >= _elements.Count) {
					_elements.Add(new LEGenDefaultElemModel());
				}

				_elements[i].Deserialize(list[i]);
			}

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
				LEGenDefaultElemModel elem = _elements[i];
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
