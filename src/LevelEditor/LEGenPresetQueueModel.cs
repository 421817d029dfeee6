/*
 * Holds a repeat count and an ordered list of LEGenPresetQueueElemModel entries, stored in a dict
 * as "cycleTimes" and a "presetQueue" list. Elements map to list entries by index. Both directions
 * reuse existing objects and trim the longer side to match.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenPresetQueueModel
	{
		private int _cycles;
		private List<LEGenPresetQueueElemModel> _elements;

		public LEGenPresetQueueModel(int cycles = 1, LEGenPresetQueueElemModel[] elements = null)
		{
			_cycles = cycles;

			if (elements != null) {
				_elements = new List<LEGenPresetQueueElemModel>(elements);
			}
			else {
				_elements = new List<LEGenPresetQueueElemModel>();
			}
		}

		public int cycles
		{
			get {
				return _cycles;
			}
			set {
				_cycles = value;
			}
		}

		public int elementCount
		{
			get {
				return _elements.Count;
			}
		}

		public LEGenPresetQueueElemModel GetElementAt(int index)
		{
			if (index >= 0 && index < _elements.Count) {
				return _elements[index];
			}

			return null;
		}

		public void AddElement(LEGenPresetQueueElemModel element)
		{
			_elements.Add(element);
		}

		public void RemoveElementAt(int index)
		{
			_elements.RemoveAt(index);
		}

		public void Deserialize(MTJSONObject data)
		{
			// Read with 1 as the fallback argument; Serialize writes cycleTimes only above 1, so a
			// count of 1, 0 or a negative value is saved as an absent key.
			_cycles = data.GetInt("cycleTimes", 1);

			if (data["presetQueue"] != null) {
				List<MTJSONObject> list = data["presetQueue"].list;
				for (int i = 0, count = list.Count; i < count; i++) {
					if (i >= _elements.Count) {
						_elements.Add(new LEGenPresetQueueElemModel());
					}

					_elements[i].Deserialize(list[i]);
				}

				if (_elements.Count > list.Count) {
					_elements.RemoveRange(list.Count, _elements.Count - list.Count);
				}
			}
			else {
				// A missing presetQueue key means an empty queue.
				_elements.Clear();
			}
		}

		public MTJSONObject Serialize(MTJSONObject data = null)
		{
			if (data == null) {
				data = MTJSONObject.CreateDict();
			}

			if (_cycles > 1) {
				data.Set("cycleTimes", _cycles);
			}
			else {
				data.Remove("cycleTimes");
			}

			// Created when absent, so Serialize always writes presetQueue, even as an empty list
			// when there are zero elements.
			if (data["presetQueue"] == null) {
				data["presetQueue"] = MTJSONObject.CreateList();
			}

			List<MTJSONObject> list = data["presetQueue"].list;
			for (int i = 0, count = _elements.Count; i < count; i++) {
				LEGenPresetQueueElemModel elem = _elements[i];
				// Existing entry dicts are rewritten in place, and new ones are made only past the
				// list's current length.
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
