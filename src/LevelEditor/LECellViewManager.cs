/*
 * Scene-wide singleton that builds the catalogue of cell property types from the children of one
 * full-property cell prefab. The child order fixes everything else: the prefab list drives
 * LECellView.Deserialize and Serialize, the type list drives sibling order, and each type's base z
 * counts down from its position. The lists and the z table are built on first use and then kept.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace LevelEditor
{
	public class LECellViewManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; it is null outside that span, which
		/// LECellView.OrderProperties checks for.
		/// </summary>
		private static LECellViewManager _current;

		// because substep = row * 100 + col
		// so we need 100 * 100 at least for one grid border
		private const float PROPERTY_Z_ORDER_STEP = 1.0f;

		public LECellView fullPropertyCellViewPrefab;
		
		private LECellProperty[] _allPropertyPrefabs;
		private Type[] _allPropertyTypes;
		private Dictionary<Type, float> _allPropertyZOrders;

		public static LECellViewManager Current
		{
			get { return _current; }
		}
		
		private void Awake()
		{
			_current = this;
		}
		private void OnDestroy()
		{
			_current = null;
		}
		
		public LECellView CreateFullPropertyCellView()
		{
			return GameObject.Instantiate(fullPropertyCellViewPrefab);
		}
		/// <summary>
		/// Returns null when no prefab has exactly type T; subclasses do not match.
		/// </summary>
		public T CreateCellProperty<T>() where T : LECellProperty
		{
			var key = typeof(T);
			var properties = GetAllPropertyPrefabs();
			
			for (int i = 0; i < properties.Length; i++)
			{
				if (properties[i].GetType() == key)
				{
					LECellProperty property = GameObject.Instantiate(properties[i]);
					property.name = property.PropertyName();
					return property as T;
				}
			}
			return null;
		}
		public string GetPropertyName<T>() where T : LECellProperty
		{
			var key = typeof(T);
			return GetPropertyName(key);
		}
		public string GetPropertyName(Type propertyType)
		{
			var properties = GetAllPropertyPrefabs();
			
			for (int i = 0; i < properties.Length; i++)
			{
				if (properties[i].GetType() == propertyType)
				{
					return properties[i].PropertyName();
				}
			}
			return null;
		}
		
		/// <summary>
		/// Read once and cached; the array order is the child order in the prefab.
		/// </summary>
		public LECellProperty[] GetAllPropertyPrefabs()
		{
			if (_allPropertyPrefabs == null)
			{
				_allPropertyPrefabs = fullPropertyCellViewPrefab.GetComponentsInChildren<LECellProperty>();
			}
			return _allPropertyPrefabs;
		}
		public Type[] GetAllPropertyTypes()
		{
			if (_allPropertyTypes == null)
			{
				var properties = GetAllPropertyPrefabs();
				_allPropertyTypes = new Type[properties.Length];
				for (int i = 0, count = properties.Length; i < count; i++)
				{
					_allPropertyTypes[i] = properties[i].GetType();
				}
			}
			return _allPropertyTypes;
		}
		public float GetPropertyZOrder<T>() where T : LECellProperty
		{
			var type = typeof(T);
			return GetPropertyZOrder(type);
		}
		public float GetPropertyZOrder(Type propertyType)
		{
			if (_allPropertyZOrders == null)
			{
				var types = GetAllPropertyTypes();
				_allPropertyZOrders = new Dictionary<Type, float>(types.Length);
				for (int i = 0, count = types.Length; i < count; i++)
				{
					// Reversed index: with 5 types the first gets 4 and the last gets 0.
					_allPropertyZOrders.Add(types[i], (count - 1 - i) * PROPERTY_Z_ORDER_STEP);
				}
			}
			float posz = 0f;
			// Unknown types fall back to 0, the same z as the last type.
			_allPropertyZOrders.TryGetValue(propertyType, out posz);
			return posz;
		}
		/// <summary>
		/// Top-most is the last type at z 0, and bottom-most is the first at z count-1. Both index
		/// the list, so at least one type is needed.
		/// </summary>
		public float GetTopMostPropertyZOrder()
		{
			var types = GetAllPropertyTypes();
			return GetPropertyZOrder(types[types.Length - 1]);
		}
		public float GetBottomMostPropertyZOrder()
		{
			var types = GetAllPropertyTypes();
			return GetPropertyZOrder(types[0]);
		}
	}
}
