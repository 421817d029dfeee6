/*
 * Cell property describing a collection item by type, facing and a row/column span, stored in a
 * "collection" JSON entry. The span setters reshape the pair for each type: ToyUnicorn keeps a 2:1
 * block aligned with its facing and ToyDuck keeps a square. A quarter turn reruns the row setter,
 * so the block turns with the item. UpdateView scales, rotates and offsets the sprite to cover the
 * block, and for grid cells it registers or clears a start flag on the level grid.
 */
using System;
using UnityEngine;
using QuabeRex.Utils;
using System.Collections.Generic;

namespace LevelEditor
{
	public class LECollection : LECellProperty 
	{
		[SerializeField]
		private CollectionType _type;
		/// <summary>
		/// Index into the base class's fourDirections array.
		/// </summary>
		[SerializeField]
		private int _directionIndex = 0;
		[SerializeField]
		private int _rowSpan = 1;
		[SerializeField]
		private int _colSpan = 1;

		public CollectionType type
		{
			get{ return _type; }
			set
			{
				_type = value;
				
				// None is never stored through this setter; it becomes ToyUnicorn. Deserialize and
				// CopyFrom bypass the setter, so UpdateView still handles None.
				if (_type == CollectionType.None)
				{
					_type = CollectionType.ToyUnicorn;
				}
			}
		}
		public Direction direction
		{
			get
			{
				// An index outside fourDirections reads as Direction.None.
				if (_directionIndex >= 0 &&
					_directionIndex < fourDirections.Length)
				{
					return fourDirections[_directionIndex];
				}
				else
				{
					return Direction.None;
				}
			}
			set
			{
				var oldDir = DirectionUtil.dirToV2(direction);
				_directionIndex = Array.IndexOf(fourDirections, value);
				// A direction missing from fourDirections falls back to index 0.
				if (_directionIndex == -1)
				{
					_directionIndex = 0;
				}
				// When the old and new vectors share no nonzero axis (a quarter turn), rowSpan is
				// reassigned from colSpan. Example: a ToyUnicorn facing Up with 4 rows and 2 cols,
				// turned Left: rowSpan=2 makes colSpan 4, giving a 2x4 block.
				if (oldDir != DirectionUtil.v2None)
				{
					var newDir = DirectionUtil.dirToV2(direction);
					if (oldDir.x * newDir.x == 0 && oldDir.y * newDir.y == 0)
					{
						rowSpan = _colSpan;
					}
				}
			}
		}
		public int rowSpan
		{
			get { return _rowSpan; }
			set
			{
				// Capped at 9 for every type; only ToyUnicorn and ToyDuck enforce a minimum and
				// derive the other span. For an Up/Down unicorn the rows are forced even: 5 gives
				// cols 2 and rows 4. For a Left/Right unicorn, 3 rows give 6 cols.
				_rowSpan = Mathf.Min(value, 9);
				if (_type == CollectionType.ToyUnicorn)
				{
					var dir = direction;
					if (dir == Direction.Up || dir == Direction.Down)
					{
						if (_rowSpan < 2)
						{
							_rowSpan = 2;
						}
						_colSpan = _rowSpan / 2;
						_rowSpan = _colSpan * 2;
					}
					else if (dir == Direction.Left || dir == Direction.Right)
					{
						if (_rowSpan < 1)
						{
							_rowSpan = 1;
						}
						_colSpan = _rowSpan * 2;
					}
				}
				else if (_type == CollectionType.ToyDuck)
				{
					if (_rowSpan < 1)
					{
						_rowSpan = 1;
					}
					_colSpan = _rowSpan;
				}
			}
		}
		public int colSpan
		{
			get { return _colSpan; }
			set
			{
				// Mirror of rowSpan: a Left/Right unicorn with 7 cols becomes rows 3, cols 6; a
				// value of 20 is first capped to 9, giving rows 4, cols 8.
				_colSpan = Mathf.Min(value, 9);
				if (_type == CollectionType.ToyUnicorn)
				{
					var dir = direction;
					if (dir == Direction.Left || dir == Direction.Right)
					{
						if (_colSpan < 2)
						{
							_colSpan = 2;
						}
						_rowSpan = _colSpan / 2;
						_colSpan = _rowSpan * 2;
					}
					else if (dir == Direction.Up || dir == Direction.Down)
					{
						if (_colSpan < 1)
						{
							_colSpan = 1;
						}
						_rowSpan = _colSpan * 2;
					}
				}
				else if (_type == CollectionType.ToyDuck)
				{
					if (_colSpan < 1)
					{
						_colSpan = 1;
					}
					_rowSpan = _colSpan;
				}
			}
		}

		/// <summary>
		/// Serialized field values go through the setters so they are normalized. type is set first
		/// because the span rules depend on it, and direction comes before the spans because they
		/// depend on facing.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			type = _type;
			direction = direction;
			rowSpan = _rowSpan;
			colSpan = _colSpan;
		}
		
		public override string PropertyName()
		{
			return "Collection";
		}
		public override bool Equals(LECellProperty other)
		{
			if (other is LECollection)
			{
				var otherCollection = other as LECollection;
				return (otherCollection._type == _type &&
						otherCollection._directionIndex == _directionIndex &&
						otherCollection._rowSpan == _rowSpan &&
						otherCollection._colSpan == _colSpan);
			}
			return false;
		}
		
		public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
		{
			// Base views are requested with a title, whatever includeTitle says.
			var views = base.GetPropertyInfoView(true);

			var rowSpanView = PropertyViewManager.Current.CreateInputView();
			var colSpanView = PropertyViewManager.Current.CreateInputView();
			var directionView = PropertyViewManager.Current.CreateDropdownView();
			
			// Applies the typed row through the setter, then rewrites the row input if the setter
			// adjusted it; otherwise it refreshes the column input when the column moved. Only one
			// input is rewritten per edit.
			Action<string> action = (value) =>
			{
				this.rowSpan = rowSpanView.numberValue;
				if (rowSpanView.numberValue != _rowSpan)
				{
					rowSpanView.SetInputValue(_rowSpan.ToString());
				}
				else if (colSpanView.numberValue != _colSpan)
				{
					colSpanView.SetInputValue(_colSpan.ToString());
				}
			};
			rowSpanView.SetView("Row Span", _rowSpan.ToString(), true, action);
			views.Add(rowSpanView.transform as RectTransform);
			
			action = (value) =>
			{
				this.colSpan = colSpanView.numberValue;
				if (colSpanView.numberValue != _colSpan)
				{
					colSpanView.SetInputValue(_colSpan.ToString());
				}
				else if (rowSpanView.numberValue != _rowSpan)
				{
					rowSpanView.SetInputValue(_rowSpan.ToString());
				}
			};
			colSpanView.SetView("Col Span", _colSpan.ToString(), true, action);
			views.Add(colSpanView.transform as RectTransform);
			
			UnityEngine.UI.Dropdown.DropdownEvent e = new UnityEngine.UI.Dropdown.DropdownEvent();
			// The dropdown index is used directly as an index into fourDirections. A quarter turn
			// can change the spans, so the row input is refreshed.
			e.AddListener((index) => 
			{
				this.direction = fourDirections[index];
				if (rowSpanView.numberValue != _rowSpan)
				{
					rowSpanView.SetInputValue(_rowSpan.ToString());
				}
			});
			directionView.SetView("Direction", GetFourDirectionNames(), _directionIndex, e);
			views.Add(directionView.transform as RectTransform);
			
			return views;
		}
		
		/// <summary>
		/// Copies the raw fields without the setters, so the values are taken exactly as the source
		/// holds them.
		/// </summary>
		public override bool CopyFrom(LECellProperty other)
		{
			var property = other as LECollection;
			if (property == null)
			{
				return false;
			}
			_type = property._type;
			_rowSpan = property._rowSpan;
			_colSpan = property._colSpan;
			_directionIndex = property._directionIndex;
			
			return base.CopyFrom(other);
		}
		
		public override bool CanDeserialize(MTJSONObject cellData)
		{
			return cellData["collection"] != null;
		}
		public override bool Deserialize(MTJSONObject cellData)
		{
			var obj = cellData["collection"];
			if (obj != null)
			{
				// type and spans are read straight into the fields with no defaults or
				// normalization, while direction uses GetInt with default 0 and is mapped to an
				// index with fallback 0.
				_type = (CollectionType)obj["type"].i;
				_rowSpan = obj["rowSpan"].i;
				_colSpan = obj["colSpan"].i;
				_directionIndex = GetFourDirectionIndex((Direction)obj.GetInt("direction", 0), 0);
				
				return base.Deserialize(cellData);
			}
			else
			{
				// False makes LECellView.Deserialize remove this property.
				return false;
			}
		}
		public override bool Serialize(MTJSONObject cellData)
		{
			var obj = cellData["collection"];
			// An existing dictionary is updated in place; a new one is added when the entry is
			// missing or is not a dictionary.
			if (obj == null || !obj.isDict)
			{
				obj = MTJSONObject.CreateDict();
				cellData.Add("collection", obj);
			}

			obj.Set("type", (int)_type);
			obj.Set("rowSpan", _rowSpan);
			obj.Set("colSpan", _colSpan);
			// Direction is stored as the enum value, not the index; Deserialize maps it back.
			obj.Set("direction", (int)fourDirections[_directionIndex]);
			
			return base.Serialize(cellData);
		}
		/// <summary>
		/// Called by LECellView.Serialize when the cell no longer holds a collection.
		/// </summary>
		public override void RemoveSelfFromCellData(MTJSONObject cellData)
		{
			cellData.Remove("collection");
		}

		public override void OnRemoveFromCell()
		{
			// Start flags belong to cells in the level grid, so UI copies skip this.
			if (!isUI && LevelEditorController.current != null)
			{
				// 在这里和baseCellDataManager上删除会比较好
				// 不然在AddPropertyToCell会调用GetNextStartFlag，会有一次判断是没必要的
				var model = cellView.model;
				int row = model.row;
				int col = model.col;
				LevelEditorController.current.grid.DeleteCollectionStartFlag(row, col);
			}
			base.OnRemoveFromCell();
		}
		protected override void UpdateView()
		{
			if (_type == CollectionType.None)
			{
				SetSprite(null);
				base.UpdateView();
			}
			else
			{
				SetSprite(LEAssets.current.GetSprite(_type.ToString()));

				Direction dir = fourDirections[_directionIndex];
				Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
				Vector3 localAngles = new Vector3(0.0f, 0.0f, 0.0f);
				// z is kept so that the depth set by LECellView.OrderProperties survives.
				Vector3 localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
				if (!isUI)
				{
					if (_type == CollectionType.ToyDuck)
					{
						// Block offset: a 3x3 duck gets scale 3 and is shifted by 1.0 on x and y,
						// so the sprite covers the block from this cell.
						scale.x = scale.y = scale.z = Mathf.Min(_rowSpan, _colSpan);
						localPosition.x = scale.x / 2f - 0.5f;
						localPosition.y = scale.y / 2f - 0.5f;
					}
					else if (_type == CollectionType.ToyUnicorn)
					{
						// Left/Right: rows 2 and cols 4 give scale 2, x 1.5, y 0.5. Up/Down: rows
						// 4 and cols 2 give scale 2, x 0.5, y 1.5. The scale never drops below 1.
						if (dir == Direction.Left || dir == Direction.Right)
						{
							scale.x = scale.y = scale.z = Mathf.Max(1, (Mathf.Min(_rowSpan, _colSpan / 2.0f)));
							localPosition.x = scale.x - 0.5f;
							localPosition.y = scale.y / 2f - 0.5f;
						}
						else
						{
							scale.x = scale.y = scale.z = Mathf.Max(1, (Mathf.Min(_rowSpan / 2.0f, _colSpan)));
							localPosition.x = scale.x / 2f - 0.5f;
							localPosition.y = scale.y - 0.5f;
						}
					}
				}
				else
				{
					// In UI the unicorn is halved on x only, with no span scaling.
					if (_type == CollectionType.ToyUnicorn)
					{
						scale.x = 0.5f;
					}
				}

				// Up and any other direction keep 0 degrees.
				switch (dir)
				{
				case Direction.Left:
					localAngles.z = 90.0f;
					break;
				case Direction.Right:
					localAngles.z = 270.0f;
					break;
				case Direction.Down:
					localAngles.z = 180.0f;
					break;
				default:
					localAngles.z = 0.0f;
					break;
				}
				transform.localScale = scale;
				transform.localEulerAngles = localAngles;
				transform.localPosition = localPosition;

				if (!isUI)
				{
					var model = cellView.model;
					int row = model.row;
					int col = model.col;
					// A multi-cell block registers its start flag at this cell; a 1x1 item clears
					// any earlier flag.
					if (_rowSpan > 1 || _colSpan > 1)
					{
						LevelEditorController.current.grid.AddCollectionStartFlag(row, col, _rowSpan, _colSpan);
					}
					else
					{
						LevelEditorController.current.grid.DeleteCollectionStartFlag(row, col);
					}
				}
				base.UpdateView();
			}
		}
	}
}
