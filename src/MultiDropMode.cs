/*
 * Picks rounds in which default conditions drop a jelly a second time. Each SuccessfulSwitch event
 * lowers a countdown; at zero, the mode is active for that round and the countdown is redrawn
 * between minInterval and maxInterval. While active, RegisterElementPrototype records a jelly and
 * makes that condition's counter odd. TryGetElementPrototype then returns the same jelly once and
 * makes the counter even again. Once any counter passes maxLimit, the mode turns off for the rest
 * of the round.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;

public class MultiDropMode
{
    private int _initCount;
    private int minInterval;
    private int maxInterval;
    private int maxLimit; // 限制最大次数
    private const int MAX_CONTINUOUS_DROP = 2;

    /// <summary>
    /// Both dictionaries are keyed by condition. Calling TryGetElementPrototype or
    /// RegisterElementPrototype with an unbound condition throws.
    /// </summary>
    private Dictionary<IGenerateCondition, int> spawnCounters;
    private Dictionary<IGenerateCondition, ElementPrototype> registeredElements;

    private bool _activeThisRound;
    private int _count;

    /// <summary>
    /// The initial countdown is one random entry of initCounts. An empty list gives 0, which
    /// activates the mode at once.
    /// </summary>
    public MultiDropMode(List<int> initCounts, int minInterval, int maxInterval, int maxLimit)
    {
        _initCount = 0;
        if (initCounts.Count > 0)
        {
            _initCount = initCounts[Random.Range(0, initCounts.Count)];
        }
        _count = _initCount;
        
        this.minInterval = minInterval;
        this.maxInterval = maxInterval;
        
        this.maxLimit = maxLimit;

        this._activeThisRound = false;
        this.spawnCounters = new Dictionary<IGenerateCondition, int>();
        this.registeredElements = new Dictionary<IGenerateCondition, ElementPrototype>();
        ModelBinder.BindProp (ModelPropKey.SuccessfulSwitch.ToString (), new ModelBinder.PropChangedListener (this.OnSuccessfulSwitch));

        if (_count <= 0)
        {
            _activeThisRound = true;
            Reset();
        }
    }

    public void BindGenerateCondition(IGenerateCondition igc)
    {
        this.spawnCounters.Add(igc, 0);
        this.registeredElements.Add(igc, null);
    }

    public ElementPrototype TryGetElementPrototype(IGenerateCondition igc)
    {
        if (!_activeThisRound) return null;

        // Example: counter 0 returns null. After a jelly registers, the counter is 1, so this call
        // returns that jelly and leaves the counter at 2.
        if (spawnCounters[igc]%2 == 0) return null;

        CountSpawn(igc);
        return registeredElements[igc];
    }

    public void RegisterElementPrototype(IGenerateCondition igc, ElementPrototype ep)
    {
        // Only jellies are recorded, and nothing is recorded while the mode is inactive.
        if (!_activeThisRound || ep.Type != ElementType.Jelly) return;

        CountSpawn(igc);

        registeredElements[igc] = ep;
    }

    private void CountSpawn(IGenerateCondition igc)
    {
        spawnCounters[igc]++;
        // Example: with maxLimit 4, the fifth count makes 5 > 4 and ends the active round.
        if (spawnCounters[igc] > maxLimit)
        {
            Debug.Log("reach multi drop limit!");
            _activeThisRound = false;
        }
    }

    private void OnSuccessfulSwitch(object obj)
    {
        // Any switch first ends the active round, so a round stays active only until the next
        // successful switch.
        _activeThisRound = false;
        _count--;
        if (_count > 0) return;

        Debug.Log("MultiDrop Active this Round!");
        _activeThisRound = true;
        Reset();
    }

    private void Reset()
    {
        var keyList = new List<IGenerateCondition>(spawnCounters.Keys);
        for (int x = 0; x < keyList.Count; x++)
        {
            IGenerateCondition key = keyList[x];
            spawnCounters[key] = 0;
            registeredElements[key] = null;
        }
        // Random.Range with int arguments excludes its maximum, hence the +1. With min 3 and max
        // 5, the draw is 3, 4 or 5.
        _count = Random.Range(minInterval,maxInterval+1);
    }

    public void OnDestroy()
    {
        ModelBinder.UnbindProp (ModelPropKey.SuccessfulSwitch.ToString (), new ModelBinder.PropChangedListener (this.OnSuccessfulSwitch));
    }

    public string GetDebugInfo()
    {
        return "initCount:" + _initCount + " minInterval:" + minInterval  + " maxInterval:" + maxInterval + " maxDropPerRound:" + maxLimit + " countDown:" + _count;
    }
}
