/*
 * Keeps one display object per property type for a single editor grid cell, stored in a dictionary
 * keyed by the property's runtime type, and moves those objects between JSON cell data, other
 * cells and the screen. Properties enter through AddProperty, which keeps one object per type and
 * drops mutually exclusive ones, parents the object, and notifies the property and the level grid;
 * RemoveProperty reverses these steps. After each batch of additions OrderProperties restacks the
 * children in the type order that LECellViewManager reads from its full-property prefab, giving
 * each a z offset based on row and column. A cell whose parent is a RectTransform counts as a UI
 * copy: it gets no z offsets, and every property added to it is made active.
 */
using UnityEngine;
using QuabeRex.Utils;
using System;
using System.Collections.Generic;

namespace LevelEditor
{
	public class LECellView : MonoBehaviour 
	{
		// 每一次属性的zOrder都略微相差0.0001，避免完全重合
		private const float PROPERTY_Z_ORDER_SUBSTEP = 0.0001f;
		
		/// <summary>
		/// Grid position and saved data; when it is set before Start, Start builds the tile and
		/// loads the properties from this data.
		/// </summary>
		private LECellModel _model;
		private GameObject _tile;
		/// <summary>
		/// Cell-wide facing; a change is forwarded to every held property, while assignedDirection
		/// reads the LEDirection property instead.
		/// </summary>
		private Direction _direction = Direction.Down;
		/// <summary>
		/// At most one property per concrete type; the key is the property's GetType(), so a
		/// subclass is a separate key.
		/// </summary>
		private Dictionary<Type, LECellProperty> _properties = new Dictionary<Type, LECellProperty>();
		
		public LECellModel model
		{
			get { return _model; }
			set { _model = value; }
		}

		public Direction direction
		{
			get { return _direction; }
			set
			{
				// Properties are notified only on an actual change, so assigning the same value
				// does nothing.
				if (_direction != value)
				{
					_direction = value;
					
					var enumerator = _properties.GetEnumerator();
					while (enumerator.MoveNext())
					{
						var item = enumerator.Current;

						var property = item.Value;
						property.OnCellDirectionChanged(_direction);
					}
				}
			}
		}
		/// <summary>
		/// Direction.None when the cell holds no LEDirection property.
		/// </summary>
		public Direction assignedDirection
		{
			get
			{
				var direction = GetProperty<LEDirection>();
				if (direction != null)
				{
					return direction.direction;
				}
				return Direction.None;
			}
		}
		/// <summary>
		/// Decided by the parent transform: a RectTransform parent marks a copy shown in a UI
		/// panel, which skips z ordering and ignores visibility filtering in AddProperty.
		/// </summary>
		public bool isUI
		{
			get
			{
				var parent = this.transform.parent;
				return parent != null && parent is RectTransform;
			}
		}
		/// <summary>
		/// True only when LEDisable is the sole property; a disabled cell that holds anything else
		/// is not null.
		/// </summary>
		public bool isNull
		{
			get
			{
				return _properties.Count == 1 && _properties.ContainsKey(typeof(LEDisable));
			}
		}
		/// <summary>
		/// A cell holding LEDisable or LEShaft is hidden, whatever its other properties are.
		/// </summary>
		public bool isVisible
		{
			get
			{
				var disable = _properties.ContainsKey(typeof(LEDisable));
				var shaft = _properties.ContainsKey(typeof(LEShaft));
				return !disable && !shaft;
			}
		}

		private void Awake()
		{
			// Adopts the property objects already placed under this cell, such as those in the
			// full-property prefab; AddProperties orders them once at the end.
			var properties = gameObject.GetComponentsInChildren<LECellProperty>();
			AddProperties(properties);
		}
		private void OnDestroy()
		{
			_tile = null;
		}
		private void Start()
		{
			// Without a model there is no row or col for the tile and no data to load, so only the
			// adopted children are ordered.
			if (_model != null)
			{
				AddTile();
				Deserialize(_model.data);
			}
			else
			{
				OrderProperties();
			}
		}

		/// <summary>
		/// Cells with a border compare only by their borders. Otherwise they need the same number
		/// of properties, and each property must equal the other cell's property of the same type;
		/// with equal counts this means the same set of types.
		/// </summary>
		public bool Equals(LECellView other)
		{
			var thisBorder = other.GetComponentInChildren<LECellBorder>();
			var otherBorder = this.GetComponentInChildren<LECellBorder>();
			if (thisBorder != null || otherBorder != null)
			{
				return thisBorder != null && otherBorder != null && thisBorder.Equals(otherBorder);
			}
			if (other._properties.Count == _properties.Count)
			{
				var enumerator = _properties.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;

					var type = item.Key;
					var property = item.Value;

					var otherProperty = other.GetProperty(type);
					if (otherProperty == null || !otherProperty.Equals(property))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		
		public void SetTileVisible(bool visible)
		{
			if (_tile != null)
			{
				_tile.SetActive(visible);
			}
		}
		public List<RectTransform> GetPropertyInfoView(bool includeHidden = false)
		{
			// A border supplies its own item views and replaces the per-property views entirely.
			var border = GetComponentInChildren<LECellBorder>();
			if (border != null)
			{
				return border.GetItemView();
			}
			var views = new List<RectTransform>();

			var properties = GetProperties(includeHidden);
			for (int i = 0, count = properties.Length; i < count; i++)
			{
				views.AddRange(properties[i].GetPropertyInfoView(false));
			}
			return views;
		}
		
		/// <summary>
		/// Walks every known property prefab. A held property reloads itself and is removed when it
		/// reports failure, while a missing one is cloned from the prefab when the data contains
		/// it. Only additions need restacking, because a removal does not change the z of the
		/// remaining types.
		/// </summary>
		public void Deserialize(MTJSONObject cellData)
		{
			bool changed = false;
			var prefabs = LECellViewManager.Current.GetAllPropertyPrefabs();
			for (int i = 0, count = prefabs.Length; i < count; i++)
			{
				var key = prefabs[i].GetType();
				LECellProperty property;
				if (_properties.TryGetValue(key, out property))
				{
					if (!property.Deserialize(cellData))
					{
						RemoveProperty(key);
					}
				}
				else if (prefabs[i].CanDeserialize(cellData))
				{
					// Added with order=false so that restacking happens once, after the loop.
					property = GameObject.Instantiate(prefabs[i]);
					property.name = property.PropertyName();
					property.Deserialize(cellData);

					AddProperty(property, false);

					if (!changed)
					{
						changed = true;
					}
				}
			}
			if (changed)
			{
				OrderProperties();
			}
		}
		/// <summary>
		/// With no input a new dictionary is filled. With an existing one, entries for property
		/// types this cell lacks are stripped first, so stale keys do not survive.
		/// </summary>
		public MTJSONObject Serialize(MTJSONObject cellData = null, bool includeRowCol = false)
		{
			if (cellData == null)
			{
				cellData = MTJSONObject.CreateDict();
			}
			else
			{
				var prefabs = LECellViewManager.Current.GetAllPropertyPrefabs();

				for (int i = 0, count = prefabs.Length; i < count; i++)
				{
					var key = prefabs[i].GetType();
					if (!_properties.ContainsKey(key))
					{
						prefabs[i].RemoveSelfFromCellData(cellData);
					}
				}
			}

			var enumerator = _properties.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var item = enumerator.Current;

				var property = item.Value;
				property.Serialize(cellData);
			}

			// row and col are -1 when the cell has no model; without includeRowCol any earlier row
			// and col keys are removed.
			if (includeRowCol)
			{
				int row = -1;
				int col = -1;
				if (_model != null)
				{
					row = _model.row;
					col = _model.col;
				}
				cellData.Set("row", row);
				cellData.Set("col", col);
			}
			else
			{
				cellData.Remove("row");
				cellData.Remove("col");
			}

			return cellData;
		}
		
		public bool HasVisibleProperty()
		{
			var enumerator = _properties.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var item = enumerator.Current;

				var property = item.Value;
				if (OperationManager.Current.IsPropertyVisible(property.GetType()))
				{
					return true;
				}
			}
			return false;

		}
		/// <summary>
		/// Hidden means the OperationManager marks the type invisible; includeHidden returns every
		/// held property. The result is a snapshot array, so callers can remove properties while
		/// they iterate it.
		/// </summary>
		public LECellProperty[] GetProperties(bool includeHidden = false)
		{
			var properties = new List<LECellProperty>(_properties.Count);
			var enumerator = _properties.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var item = enumerator.Current;

				var property = item.Value;
				if (!includeHidden && !OperationManager.Current.IsPropertyVisible(property.GetType()))
				{
					continue;
				}
				properties.Add(property);
			}
			return properties.ToArray();
		}
		public LECellProperty GetProperty(Type type)
		{
			if (HasProperty(type))
			{
				return _properties[type];
			}
			return null;
		}
		public T GetProperty<T>() where T : LECellProperty
		{
			Type key = typeof(T);
			if (HasProperty(key))
			{
				return _properties[key] as T;
			}
			return null;
		}
		public bool HasProperty(Type type)
		{
			return _properties.ContainsKey(type);
		}
		public bool HasProperty<T>() where T : LECellProperty
		{
			return _properties.ContainsKey(typeof(T));
		}
		/// <summary>
		/// Checks identity: a different instance of the same type held by this cell gives false.
		/// </summary>
		public bool HasProperty(LECellProperty property)
		{
			LECellProperty p;
			if (_properties.TryGetValue(property.GetType(), out p))
			{
				return p == property;
			}
			return false;
		}
		/// <summary>
		/// An existing property of the same type is updated in place through CopyFrom instead of
		/// being replaced. order=false lets batch callers restack once.
		/// </summary>
		public void AddProperty(LECellProperty property, bool order = true)
		{
			if (property == null)
			{
				return;
			}
			var key = property.GetType();
			var parent = property.cellView;

			LECellProperty old;
			if (_properties.TryGetValue(key, out old))
			{
				if (old != property)
				{
					old.CopyFrom(property);
					// An incoming object that already reports this cell as its owner would stay as
					// a second object of the same type, so it is destroyed after its values are
					// copied.
					if (parent == this)
					{
						GameObject.Destroy(property.gameObject);
					}
				}
			}
			else
			{
				// Mutually exclusive properties already held are removed before the new one is
				// stored; iterating the snapshot array keeps this valid while the dictionary
				// changes.
				var properties = GetProperties(true);
				for (int i = properties.Length - 1; i >= 0; i--)
				{
					if (LECellProperty.isExclusive(property, properties[i]))
					{
						RemoveProperty(properties[i].GetType());
					}
				}
				// A property owned by another cell is cloned, so the source cell keeps its own
				// object.
				if (parent != null && parent != this)
				{
					property = GameObject.Instantiate(property);
					property.name = property.PropertyName();
				}
				_properties.Add(key, property);
				
				// The cast requires each property object to carry a RectTransform; the anchors
				// stretch it over the whole cell.
				RectTransform rt = (RectTransform)property.transform;
				rt.SetParent(this.transform, false);
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;
				rt.sizeDelta = Vector2.zero;
				rt.localPosition = Vector3.zero;
				// UI copies always show the property; grid cells follow the OperationManager
				// visibility setting for the type.
				property.gameObject.SetActive(isUI ? true : OperationManager.Current.IsPropertyVisible(key));

				property.OnAddToCell();

				if (LevelEditorController.current != null)
				{
					var grid = LevelEditorController.current.grid;
					if (grid != null)
					{
						grid.OnPropertyAddToCell(property, this);
					}
				}
				if (order)
				{
					OrderProperties();
				}
			}
		}
		public void AddProperties(LECellProperty[] properties)
		{
			for (int i = 0, count = properties.Length; i < count; i++)
			{
				var p = properties[i];
				AddProperty(p, false);
			}
			OrderProperties();
		}
		public void AddProperties(LECellView cellView, bool includeHidden = false)
		{
			var properties = cellView.GetProperties(includeHidden);
			AddProperties(properties);
		}
		/// <summary>
		/// The property and the grid are told before the dictionary entry goes, so both still see
		/// the property as part of this cell; the object is then destroyed.
		/// </summary>
		public void RemoveProperty(Type type)
		{
			LECellProperty property;
			if (_properties.TryGetValue(type, out property))
			{
				property.OnRemoveFromCell();
				
				if (LevelEditorController.current != null)
				{
					var grid = LevelEditorController.current.grid;
					if (grid != null)
					{
						grid.OnPropertyRemoveFromCell(property, this);
					}
				}
				_properties.Remove(type);
				
				GameObject.Destroy(property.gameObject);
			}
		}
		/// <summary>
		/// includeDisable=false keeps an LEDisable property in place; only properties selected by
		/// includeHidden are removed.
		/// </summary>
		public void RemoveAllProperties(bool includeHidden = false, bool includeDisable = true)
		{
			var properties = GetProperties(includeHidden);
			for (int i = 0, count = properties.Length; i < count; i++)
			{
				if (!includeDisable && properties[i] is LEDisable)
				{
					continue;
				}
				RemoveProperty(properties[i].GetType());
			}
		}
		
		/// <summary>
		/// Paints visible properties from another cell. For a generator, the facing of LEDirection
		/// is turned away from the first missing neighbour, checked above, below, left, then right.
		/// </summary>
		public void DrawFrom(LECellView cellView, Direction dir)
		{
			// The target cell must have a model when the source holds LEGenerator. Example: with
			// no cell at row+1, the facing becomes Down.
			var d = dir;
			if (cellView.HasProperty<LEGenerator>())
			{
				var model = LevelEditorController.levelModel.grid;
				if (!model.HasCell(_model.row + 1, _model.col))
				{
					d = Direction.Down;
				}
				else if (!model.HasCell(_model.row - 1, _model.col))
				{
					d = Direction.Up;
				}
				else if (!model.HasCell(_model.row, _model.col - 1))
				{
					d = Direction.Right;
				}
				else if (!model.HasCell(_model.row, _model.col + 1))
				{
					d = Direction.Left;
				}
			}
			// Only the source's visible properties are copied. After AddProperties each of their
			// types is held here, either as a fresh clone or as an updated existing object, and
			// gets a direction: d for LEDirection, dir for the rest.
			var properties = cellView.GetProperties();
			AddProperties(properties);

			for (int i = 0, count = properties.Length; i < count; i++)
			{
				var property = properties[i];
				var type = property.GetType();
				_properties[type].UpdateDirection(property is LEDirection ? d : dir);
			}
		}
		/// <summary>
		/// A source border replaces all of this cell's properties. Otherwise this cell's border is
		/// dropped, properties whose types the source lacks are removed, and the source's
		/// properties are merged in, both steps limited by includeHidden.
		/// </summary>
		public void CopyFrom(LECellView cellView, bool includeHidden = false)
		{
			var otherBorder = cellView.GetComponentInChildren<LECellBorder>();
			var thisBorder = this.GetComponentInChildren<LECellBorder>();
			if (otherBorder != null)
			{
				RemoveAllProperties(true, true);
				if (thisBorder != null)
				{
					thisBorder.CopyFrom(otherBorder);
				}
				else
				{
					thisBorder = GameObject.Instantiate(otherBorder);
					thisBorder.name = thisBorder.itemName;
					thisBorder.transform.SetParent(this.transform, false);
				}
			}
			else
			{
				if (thisBorder != null)
				{
					GameObject.Destroy(thisBorder.gameObject);
				}
				var properties = GetProperties(includeHidden);

				for (int i = 0, count = properties.Length; i < count; i++)
				{
					Type key = properties[i].GetType();
					if (!cellView._properties.ContainsKey(key))
					{
						RemoveProperty(key);
					}
				}
				AddProperties(cellView, includeHidden);
			}
		}
		public void SetPropertyVisible(Type propertyType, bool visible)
		{
			LECellProperty property = null;
			_properties.TryGetValue(propertyType, out property);
			if (property != null)
			{
				property.gameObject.SetActive(visible);
			}
		}

		public void Clear()
		{
			var border = GetComponentInChildren<LECellBorder>();
			if (border != null)
			{
				GameObject.Destroy(border.gameObject);
			}
			RemoveAllProperties(true, true);
		}
		
		/// <summary>
		/// Example: a type with base z 3 in the cell at row 2, col 5 gives substeps 205 and z
		/// 3.0205.
		/// </summary>
		private float GetPropertyPosZ(Type propertyType, int substeps)
		{
			// 常规属性之间需要拉开固定间隔
			return LECellViewManager.Current.GetPropertyZOrder(propertyType) + substeps * PROPERTY_Z_ORDER_SUBSTEP;
		}
		
		/// <summary>
		/// Shared by all cells, so each tile rectangle creates only one Sprite.
		/// </summary>
		private static Dictionary<Rect, Sprite> _tileSprites = new Dictionary<Rect, Sprite>();
		
		private void AddTile()
		{
			int row = _model.row;
			int col = _model.col;
			// Checkerboard: even row+col gives offset 0 and the rectangle origin (3, 3); odd gives
			// 15, so x = 3 + 3*104 = 315 and y = 3 + 3*104 = 315.
			int offset = Mathf.Abs((row + col) % 2 * 15);
			Rect rect = new Rect(0, 0, 100, 100);
			rect.x = 3 + offset / 4 * 104;
			rect.y = 3 + offset % 4 * 104;
			
			Sprite sprite = null;
			if (!_tileSprites.TryGetValue(rect, out sprite))
			{
                Texture2D sourceTexture = LevelEditorController.current.grid.tilesTexture;
                sprite = Sprite.Create(sourceTexture, rect, new Vector2(0.5f, 0.5f), 100.0f);
				_tileSprites.Add(rect, sprite);
			}

			// The tile object is created once, and later calls only swap its sprite. It sits one
			// unit past the largest property z, which also stays beyond any row/col substep offset
			// below 1.
			if (_tile == null)
			{
				_tile = new GameObject("Tile");
				_tile.AddComponent<SpriteRenderer>();
				this.transform.AddChild(_tile.transform, false);
				Vector3 pos = _tile.transform.position;
                pos.z = LECellViewManager.Current.GetBottomMostPropertyZOrder() + 1.0f;
				_tile.transform.position = pos;
			}
			var sr = _tile.GetComponent<SpriteRenderer>();
			sr.sprite = sprite;
		}
		/// <summary>
		/// Restacks in manager type order. Each held property becomes the last sibling in turn, so
		/// sibling order matches type order, and it gets its z from the type plus the row/col
		/// substep (0 for UI). The countdown stops the scan once every held property is placed;
		/// types missing from the manager list are never positioned.
		/// </summary>
		private void OrderProperties()
		{
			// No manager means no type order, so nothing is moved.
			if (LECellViewManager.Current == null)
			{
				return;
			}
			var count = _properties.Count;
			if (count > 0)
			{
				bool isUI = this.isUI;

				var types = LECellViewManager.Current.GetAllPropertyTypes();

				for (int i = 0, t = types.Length; i < t; i++)
				{
					var type = types[i];

					LECellProperty property;
					if (_properties.TryGetValue(type, out property))
					{
						float posz = 0.0f;
						if (!isUI)
						{
							int substeps = 0;
							if (_model != null)
							{
								substeps += _model.row * 100 +  _model.col;
							}
							posz = GetPropertyPosZ(type, substeps);
						}

						property.transform.SetAsLastSibling();
						property.transform.SetPositionZ(posz, true);
						count--;
						if (count == 0)
						{
							break;
						}
					}
				}
			}
		}
	}
}
