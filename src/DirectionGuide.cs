/*
 * Periodically plays a guide animation along the grid's direction chains, and on demand shows a
 * debug map of every cell's direction. Update runs one shared timer. Every GameConfig.DIR_INTERVAL
 * seconds while running, DrawDirection walks each head that has a generator along its next links.
 * It schedules one fading arrow per cell with a growing delay, then holds the timer until the
 * longest chain's animation has had time to finish. Pause and Resume only gate the interval timer,
 * not an animation already playing.
 */
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DirectionGuide : MonoBehaviour {

    private bool _isRunning;
    private bool _isGuiding;
    /// <summary>
    /// Length in seconds of the current animation: the largest value returned by DrawAlongDirection
    /// over all chains.
    /// </summary>
    private float _guidingTime;

    /// <summary>
    /// Counts toward DIR_INTERVAL while idle and toward _guidingTime while guiding, and is reset to
    /// 0 at each switch.
    /// </summary>
    private float _timeCount;

    void Start() {
        _isRunning = true;
        _isGuiding = false;

        // Starting 3 seconds short of the interval makes the first guide appear about 3 seconds
        // after start; with an interval of 10 the count starts at 7, while an interval of 3 or
        // less starts at 0 and waits the full interval.
        _timeCount = Mathf.Max(0, GameConfig.DIR_INTERVAL - 3);
    }

    void Update() {
        // While an animation plays, the timer measures it and the interval restarts from 0 only
        // after it ends, so guides started here never overlap.
        if (_isGuiding) {
            _timeCount += Time.deltaTime;
            if (_timeCount >= _guidingTime) {
                _isGuiding = false;
                _timeCount = 0;
            }
            return;
        }
        // When paused, the accumulated count is kept, so Resume continues from where it stopped.
        if (!_isRunning) {
            return;
        }
        _timeCount += Time.deltaTime;
        if (_timeCount >= GameConfig.DIR_INTERVAL) {
            _timeCount = 0;
            DrawDirection();
        }
    }

    public void Pause() {
        _isRunning = false;
    }

    public void Resume() {
        _isRunning = true;
    }

    private void DrawDirection() {
        _guidingTime = 0;
        var heads = LevelController.Current.level.currentGrid.heads;
        for (int i = 0, max = heads.Count; i < max; ++i) {
            var head = heads[i];
            // Only heads with a generator and at least one following cell get an arrow chain.
            if (head.HasGenerator() && head.next != null) {
                float t = DrawAlongDirection(head);
                if (_guidingTime < t) {
                    _guidingTime = t;
                }
            }
        }
        _isGuiding = true;
    }

    private float DrawAlongDirection(CellModel cell, int index = 0) {
        // Each step down the chain adds 0.2 s, and recursion stops at the cell with no next; for
        // five cells the arrows start at 0, 0.2, 0.4, 0.6 and 0.8 s and the method returns 0.8 + 1
        // = 1.8.
        float delay = index * 0.2f;
        DrawDirArrow(cell.row, cell.col, cell.direction, delay);
        if (cell.next != null) {
            return DrawAlongDirection(cell.next, index + 1);
        } else {
            return delay + 1f;
        }
    }

    private void DrawDirArrow(int row, int col, Vector2 direction, float delay) {
        // Cells with no direction or outside the active area draw nothing but still count toward
        // the chain's delays.
        if (direction == Vector2.zero) {
            return;
        }
        if (!LevelController.Current.level.currentGrid.IsActiveCell(row, col)) {
            return;
        }

        float x = col;
        float y = row;
        float rotate = 0;
        // The prefab points down at rotation 0, so up (y = 1) gives 180, down (y = -1) gives 0,
        // left (x = -1) gives -90 and right (x = 1) gives 90; any other nonzero vector keeps
        // rotation 0.
        if (direction == Vector2.up || direction == Vector2.down) {
            x = col;
            y = row;
            rotate = 90 + direction.y * 90;
        } else if (direction == Vector2.left || direction == Vector2.right) {
            x = col;
            y = row;
            rotate = 0 + direction.x * 90;
        }

        StartCoroutine(CreateArrow(delay, x, y, rotate));

    }

    private IEnumerator CreateArrow(float delay, float x, float y, float rotate) {
        yield return new WaitForSeconds(delay);
        // After its delay each arrow lives about 0.5 s: 0.2 s fade in, 0.1 s hold, 0.2 s fade out,
        // then it is destroyed.
        var arrow = AssetUtility.InstantiatePrefab("Level/Grid/arrow_down");
        arrow.Hide();
        arrow.RunActions(
            new MTFadeIn(0.2f),
            new MTDelayTime(0.1f),
            new MTFadeOut(0.2f),
            new MTDestroy(0));
        var t = arrow.transform;
        // Grid column and row map directly to local x and y under this object, with z at -10.
        t.localPosition = new Vector3(x, y, -10);
        t.localEulerAngles = new Vector3(0, 0, rotate);
        TransformUtil.AddChild(transform, t, false);
    }

    /// <summary>
    /// Places one arrow on each cell with a direction across the inclusive active range, removed
    /// after 8 seconds. An enabled generator is coloured (0.6, 1, 0), a disabled one red, a cell
    /// without a generator but with a raw direction cyan, and others white. Heads get double x
    /// scale and tails double y scale.
    /// </summary>
    public void CheatShowDirection() {
        GridModel gridModle = LevelController.Current.level.currentGrid;
        GridRange range = gridModle.activeRange;
        for (int i = range.minRow; i <= range.maxRow; ++i) {
            for (int j = range.minCol; j <= range.maxCol; ++j) {
                var c = gridModle.cells[i][j];
                if (c == null || c.direction == Vector2.zero) {
                    continue;
                }
                Vector2 direction = c.direction;
                float rotate = 0;
                float posX = 0;
                float posY = 0;
                if (direction == Vector2.up || direction == Vector2.down) {
                    posX = j;
                    posY = i;
                    rotate = 90 + direction.y * 90;
                } else if (direction == Vector2.left || direction == Vector2.right) {
                    posX = j;
                    posY = i;
                    rotate = 0 + direction.x * 90;
                } else {
                    Debug.LogError("Cell" + c.pos + " has wrong direction:" + direction);
                }

                var arrow = AssetUtility.InstantiatePrefab("Level/Grid/arrow_down");
                arrow.name = "cheatArrow_r" + i + "c" + j;
                arrow.RunActions(
                    new MTDelayTime(8f),
                    new MTDestroy(0)
                );
                var t = arrow.transform;
                var sprite = arrow.GetComponent<SpriteRenderer>();
                float r = 1;
                float g = 1;
                float b = 1;
                if (c.HasGenerator()) {
                    b = 0;
                    if (c.generatorEnable) {
                        r = 0.6f;
                    } else {
                        g = 0;
                    }
                } else if (c.rawDirection != Vector2.zero) {
                    r = 0;
                }
                sprite.color = new Color(r, g, b);
                t.localPosition = new Vector3(posX, posY, -10);
                t.localEulerAngles = new Vector3(0, 0, rotate);
                var model = LevelController.Current.level.currentGrid;
                if (model.heads.Contains(c)) {
                    t.localScale = new Vector3(2, t.localScale.y, t.localScale.z);
                }
                if (model.tails.Contains(c)) {
                    t.localScale = new Vector3(t.localScale.x, 2, t.localScale.z);
                }
                TransformUtil.AddChild(transform, arrow.transform, false);
            }
        }
    }

}
