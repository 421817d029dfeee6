/*
 * Runs game commands frame by frame and counts down per-cell receive delays. AddCommand files each
 * command into a move list or an other list, then starts it, delays it by seconds, or defers its
 * start to the next Update. Update advances both lists, starts deferred commands, then counts down
 * cell delays and releases each expired cell to the engine. Elimination commands waiting on their
 * second bomb are parked until StartSecondBombCmds moves them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Commander
{
    private List<CellModel> _delayRecvCells;
    private Dictionary<CellModel, float> _delayRecvTimes;

    private Dictionary<BaseCommand, float> _waitingTimes;
    private List<BaseCommand> _moveElemCmds;
    private List<BaseCommand> _otherCmds;
    private List<BaseCommand> _secondBombCmds;
    private List<BaseCommand> _delayStartCmds;

    private bool _isUpdating;

    public Commander()
    {
        _delayRecvCells = new List<CellModel>();
        _delayRecvTimes = new Dictionary<CellModel, float>();

        _waitingTimes = new Dictionary<BaseCommand, float>();
        _moveElemCmds = new List<BaseCommand>();
        _otherCmds = new List<BaseCommand>();
        _secondBombCmds = new List<BaseCommand>();
        _delayStartCmds = new List<BaseCommand>();
    }

    public bool isUpdating
    {
        get { return _isUpdating; }
    }

    /// <summary>
    /// Counts the two active lists and pending cell delays; commands parked for a second bomb are
    /// not counted.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            return (_moveElemCmds.Count == 0 && _otherCmds.Count == 0 && _delayRecvCells.Count == 0);
        }
    }

    public void AddCommand(BaseCommand cmd, float delay = 0, bool delayStart = false)
    {
        if (cmd is MoveElementCmd)
        {
            _moveElemCmds.Add(cmd);
        }
        else
        {
            _otherCmds.Add(cmd);
        }

        // A delayed command sits in its list but is skipped by Update until its countdown ends; a
        // deferred one is started at the end of the next Update, after the lists are updated.
        if (delay > 0)
        {
            _waitingTimes.Add(cmd, delay);
        }
        else if (delayStart)
        {
            _delayStartCmds.Add(cmd);
        }
        else
        {
            cmd.Start();
        }
    }

    public bool StartSecondBombCmds()
    {
        bool isSecondBombStart = false;
        if (_secondBombCmds.Count > 0)
        {
            int i = 0;
            // i advances only when nothing is removed, because RemoveAt shifts the next command
            // into slot i.
            while (i < _secondBombCmds.Count)
            {
                ElimSquareCmd cmd = (ElimSquareCmd)(_secondBombCmds[i]);
                if (cmd.StartSecondBomb())
                {
                    _otherCmds.Add(cmd);
                    _secondBombCmds.RemoveAt(i);
                    isSecondBombStart = true;
                }
                else
                {
                    i++;
                }
            }
            return isSecondBombStart;
        }
        return false;
    }

    public void SetCellRecvDelayTime(CellModel cell, float delayTime)
    {
        if (_delayRecvTimes.ContainsKey(cell))
        {
            // Keeps the longest requested delay: an entry of 0.3 stays 0.3 on a request of 0.2 and
            // becomes 0.5 on a request of 0.5.
            if (_delayRecvTimes[cell] < delayTime)
            {
                _delayRecvTimes[cell] = delayTime;
            }
        }
        else
        {
            _delayRecvCells.Add(cell);
            _delayRecvTimes.Add(cell, delayTime);
        }
    }

    //---------------------------------------------------------------------------

    public void Update(float deltaTime)
    {
        _isUpdating = true;
        if (_moveElemCmds.Count > 0)
        {
            UpdateCmds(_moveElemCmds, deltaTime);
        }

        if (_otherCmds.Count > 0)
        {
            UpdateCmds(_otherCmds, deltaTime);
        }

        if (_delayStartCmds.Count > 0)
        {
            for (int a = 0, b = _delayStartCmds.Count; a < b;a++)
            {
                _delayStartCmds[a].Start();
            }
            _delayStartCmds.Clear();
        }

        UpdateDelayRecvTimes(deltaTime);

        _isUpdating = false;
    }

    private void UpdateCmds(List<BaseCommand> cmds, float deltaTime)
    {
        List<int> removeIndexs = new List<int>();
        for (int i = 0, iMax = cmds.Count; i < iMax; i++)
        {
            BaseCommand cmd = cmds[i];
            if (_waitingTimes.ContainsKey(cmd))
            {
                // A delay of 0.5 with frames of 0.2 leaves 0.3, then 0.1, then reaches -0.1 and
                // starts the command; it gets no Update on the frame it starts.
                float t = _waitingTimes[cmd] - deltaTime;
                if (t <= 0)
                {
                    _waitingTimes.Remove(cmd);
                    cmd.Start();
                }
                else
                {
                    _waitingTimes[cmd] = t;
                }
            }
            else
            {
                cmd.Update(deltaTime);
                if (cmd.isDone)
                {
                    removeIndexs.Add(i);
                }
                else if (cmd is ElimSquareCmd)
                {
                    ElimSquareCmd elimCmd = (ElimSquareCmd)cmd;
                    // An elimination still waiting on its second bomb leaves the active list and
                    // is parked in _secondBombCmds.
                    if (!elimCmd.isSecondBombStart && elimCmd.bombCount == 1)
                    {
                        removeIndexs.Add(i);
                        _secondBombCmds.Add(elimCmd);
                    }
                }
            }
        }

        // Removing from the highest index down keeps the lower stored indices valid; for indices 1
        // and 3, index 3 goes first.
        for (int i = removeIndexs.Count - 1; i >= 0; i--)
        {
            cmds.RemoveAt(removeIndexs[i]);
        }
    }

    private void UpdateDelayRecvTimes(float deltaTime)
    {
        // Walking backward lets RemoveAt drop a cell without skipping the next one.
        for (int i = _delayRecvCells.Count - 1; i >= 0; i--)
        {
            CellModel cell = _delayRecvCells[i];
            float delayTime = _delayRecvTimes[cell] - deltaTime;
            if (delayTime > 0)
            {
                _delayRecvTimes[cell] = delayTime;
            }
            else
            {
                _delayRecvCells.RemoveAt(i);
                _delayRecvTimes.Remove(cell);
                Engine.Instance.SetCellAllowReceive(cell);
            }
        }
    }
}
