/*
 * Handles a button element being hit. If the element is not yet dead, it runs only the base
 * elimination and finishes. Once the element is dead, every active button with the same subType
 * and no obstacle is locked to it. Those buttons are then eliminated in batches, nearest first by
 * Manhattan distance, one batch every 0.2 s, and the command finishes after the farthest batch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ElimButtonElemCmd : ElimElementCmd {

    public static float[] BREAK_ANIM_DELAY = { 0.8f, 0.933f, 1.1f, 0.867f };

    private const float BUTTON_CELL_RECV = 0.234f;
    private const float BOOM_INTERVAL = 0.2f;

    private float _counter;
    private int _boomerId;

    private List<int> _disList;
    //index is the distance
    private Dictionary<int, List<CellModel>> _buttons;

	public ElimButtonElemCmd(ElementModel element, int targetIndex) : base(element, targetIndex) {
        _counter = 0;
        _disList = new List<int>();
        _buttons = new Dictionary<int, List<CellModel>>();
        _boomerId = element.subType;
    }

    public override ElementColor GetColor(int idx) {
        return ElementColor.None;
    }

    public override int GetElimCount() {
        return 1;
    }

    public override void Start() {
        
        if (_element.isDead) {
            Engine.Instance.SetCellRecvDelayTime(_element.row, _element.col, BUTTON_CELL_RECV);
            _view.OnHPChange();
            SoundManager.Instance.ButtonFlowerDisappear();
        } else {
            base.Start();
            SoundManager.Instance.BreakButtonFlower();
            Done();return;
            
        }

        // A null result means no matching buttons, so the command ends at once.
        if (MarkAllRelatedButtonElements()) {
            return;
        } else {
            Done();
        }
    }

    private bool MarkAllRelatedButtonElements() {
        CellModel[] allButtons = Engine.Instance.GetActiveCells(LevelController.Current.level.currentGrid, VerifyButtonWithSameId);
        if (allButtons == null) {
            return false;
        }
        for (int i = 0; i < allButtons.Length; i++) {
            ElementModel model = allButtons[i].element;
            // Each button's elimLocker points at the triggering element until its batch clears it
            // in BoomNextBatch.
            model.elimLocker = _element;
            int distance = Mathf.Abs(model.row - _element.row) + Mathf.Abs(model.col - _element.col);
            if (!_buttons.ContainsKey(distance)) {
                _buttons.Add(distance, new List<CellModel>());
            }
            _buttons[distance].Add(allButtons[i]);

            if (!_disList.Contains(distance)) {
                _disList.Add(distance);
            }
        }
        // Sorted descending so the smallest distance sits at the end. For example, distances
        // 3,1,3,2 give [3,2,1], and batches go off at distance 1, then 2, then 3.
        _disList.Sort(delegate(int x, int y) {
            return y.CompareTo(x);
        });
        return true;
    }

    private bool VerifyButtonWithSameId(CellModel cell) {
        if (!cell.HasObstacle() && cell.HasElement(ElementType.None) && cell.element.isButton && cell.element.subType == _boomerId) {
            return true;
        } else {
            return false;
        }
    }

    private void BoomNextBatch(int distance) {
        List<CellModel> list = _buttons[distance];
        for (int i = 0; i < list.Count; i++) {
            CellModel cell = list[i];
            ElementModel button = cell.element;
            button.elimLocker = null;

            int bossSaveHp = button.hp;
            // Hp is forced to 1 for the elimination call, and the popup score is multiplied by the
            // hp the button had; a score of 50 at hp 3 shows 150.
            button.hp = 1;
            int score = Engine.Instance.EliminateCell(this, cell, null, true);
            EffectController.Current.ShowElimScore(cell.row, cell.col, score * bossSaveHp, cell.showedColor);
            Engine.Instance.SetCellRecvDelayTime(button.row, button.col, BUTTON_CELL_RECV);
            Element buttonView = LevelController.Current.currGridView.GetElement(button);
            
            buttonView.OnHPChange();
        }
    }

    public override void Update(float deltaTime) {
        if (_isDone) {
            return;
        }
        _counter += deltaTime;
        // _counter resets to 0 rather than subtracting the interval, so each batch comes slightly
        // more than 0.2 s after the last.
        if (_counter > BOOM_INTERVAL ) {
            _counter = 0;
            BoomNextBatch(_disList[_disList.Count - 1]);
            SoundManager.Instance.ButtonFlowerDisappear();
            // Removing the last entry after its batch fires moves on to the next nearest distance;
            // Done runs when none remain.
            _disList.RemoveAt(_disList.Count - 1);
            if (_disList.Count == 0) {
                Done();
            }
        }
    }

    public override string ToString() {
        return string.Format("[ElimButtonElemCmd]"
            );
    }
}
