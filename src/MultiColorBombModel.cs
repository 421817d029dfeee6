/*
 * Models a bomb element with a fixed set of colors, chosen by its subtype, each of which must be
 * struck before it explodes. TryElimColor marks one color per distinct source and remembers each
 * source so it cannot hit twice in a round; those records are cleared when the engine reports
 * RoundEnded. TryElimNextColor then advances marked colors one at a time, and ReadyToBomb holds
 * once every color has reached Eliminated. The constructor subscribes to the engine's state event,
 * and OnDestroy must be called to unsubscribe.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiColorBombModel : ElementModel
{
    private ElementColor[] _colors;
    /// <summary>
    /// Holds one state per entry of _colors, at the same index, where 0 means not yet hit.
    /// </summary>
    private byte[] _elimFlags;

    /// <summary>
    /// Maps each source object to the command's elimination count at its last hit. Sources that are
    /// not commands store 0.
    /// </summary>
    private Dictionary<object, int> _elimObjs;
    
    public MultiColorBombModel(ElementConfig conf)
        : base(conf)
    {
        if (subType == (int)MultiColorBombType.Four1)
        {
            _colors = new ElementColor[]{
                ElementColor.Red,
                ElementColor.Yellow,
                ElementColor.Blue,
                ElementColor.Green,
            };
        }
        else if (subType == (int)MultiColorBombType.Four2)
        {
            _colors = new ElementColor[]{
                ElementColor.Red,
                ElementColor.Yellow,
                ElementColor.Popcorn,
                ElementColor.Green,
            };
        }
        else if (subType == (int)MultiColorBombType.Five)
        {
            _colors = new ElementColor[]{
                ElementColor.Red,
                ElementColor.Yellow,
                ElementColor.Blue,
                ElementColor.Purple,
                ElementColor.Green,
            };
        }
        else if (subType == (int)MultiColorBombType.Six)
        {
            _colors = new ElementColor[]{
                ElementColor.Red,
                ElementColor.Yellow,
                ElementColor.Blue,
                ElementColor.Brown,
                ElementColor.Purple,
                ElementColor.Green,
            };
        }
        else
        {
            // Unknown subtypes get no colors, so every TryElimColor call returns false.
            _colors = new ElementColor[0];
        }
        _elimFlags = new byte[_colors.Length];
        _elimObjs = new Dictionary<object, int>();

        notElim = true;

        Engine.Instance.StateChangeEvent += OnEngineStateChange;
    }

    public bool TryElimColor(object fromObj, ElementColor color = ElementColor.None)
    {
        BaseCommand fromCmd = fromObj as BaseCommand;//搜集的时候传进来的是命令
        // A repeated source is rejected unless it is a command whose elimination count has changed
        // since its last recorded hit.
        if (fromObj != null && _elimObjs.ContainsKey(fromObj))
        {//判断是否添加过
            if (fromCmd == null || _elimObjs[fromObj] == fromCmd.GetElimCount())
            {
                return false;
            }
        }

        int idx = -1;
        // With no color given, the command's colors are tried in order, and the first one this
        // bomb holds and has not yet marked is used.
        if (color == ElementColor.None && fromObj != null && fromCmd != null)
        {
            int i = 0;
            while ((color = fromCmd.GetColor(i++)) != ElementColor.None)
            {
                idx = System.Array.IndexOf(_colors, color);
                if (idx != -1 && _elimFlags[idx] == 0)
                {
                    break;
                }
            }
        }
        // If no color fits, the code scans forward from a random index for an unmarked slot, then
        // backward from just before that index. When every slot is marked, idx ends at -1 and the
        // call fails.
        if (color == ElementColor.None)
        {
            int rndIdx = Random.Range(0, _colors.Length);
            idx = rndIdx;
            for (; idx < _elimFlags.Length && _elimFlags[idx] != 0; idx++)
                ;
            if (idx >= _elimFlags.Length)
            {
                idx = rndIdx - 1;
                for (; idx >= 0 && _elimFlags[idx] != 0; idx--)
                    ;
            }        
        }
        else if (idx == -1)
        {
            idx = System.Array.IndexOf(_colors, color);
        }

        if (idx != -1 && _elimFlags[idx] == 0)
        {
            _elimFlags[idx] = 1;
            if (fromObj != null)
            {
                int cnt = 0;
                if (fromCmd != null)cnt = fromCmd.GetElimCount();
                _elimObjs[fromObj] = cnt;//添加记录
            }

            if (ReadyToBomb())
            {
                elimLocker = this;
            }

            return true;
        }
        return false;
    }

    public bool TryElimNextColor(out ElementColor color, out int idx)
    {
        color = ElementColor.None;
        idx = -1;

        // Moves the first slot in the Prepared state to Eliminated, so repeated calls advance the
        // colors in array order.
        for (int i = 0; i < _elimFlags.Length; i++)
        {
            if (_elimFlags[i] == (int)EState.Prepared)
            {
                _elimFlags[i] = (int)EState.Eliminated;
                color = _colors[i];
                idx = i;
                return true;
            }
        }

        return false;
    }

    public bool ReadyToBomb()
    {
        for (int i = 0; i < _elimFlags.Length; i++)
        {
            if (_elimFlags[i] != (int)EState.Eliminated)
            {
                return false;
            }
        }
        return true;
    }

    public void OnDestroy()
    {
        Engine.Instance.StateChangeEvent -= OnEngineStateChange;
    }

    private void OnEngineStateChange(EngineState state)
    {
        if (state == EngineState.RoundEnded)
        {
            _elimObjs.Clear();
        }
    }
}
