/*
 * A MonoBehaviour keeps a set of pending values, each a PropertyViewDelayInfo holding its value,
 * the unscaled time it was added and its delay. Adding, removing or clearing raises
 * onDelayInfoChanged only when the set actually changes, and duplicates are ignored by the
 * HashSet. Every frame Update gathers the entries whose delay has elapsed, removes them and raises
 * the event once, so listeners read DelayInfo to see what is still pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PropertyView<T> : MonoBehaviour {
    // variables
    private HashSet<PropertyViewDelayInfo<T>> _delayInfo = new HashSet<PropertyViewDelayInfo<T>>();
    /// <summary>
    /// Reused scratch set, needed because removing from _delayInfo while enumerating it would
    /// throw.
    /// </summary>
    private HashSet<PropertyViewDelayInfo<T>> _tempInfo  = new HashSet<PropertyViewDelayInfo<T>>();

    // properties
    public HashSet<PropertyViewDelayInfo<T>> DelayInfo {
        get {
            return _delayInfo;
        }
    }

    // function
    public PropertyViewDelayInfo<T> AddDelayInfo(float delay, T value) {
        // Uses Time.unscaledTime, the same clock Check compares against, so a changed timeScale
        // neither stretches nor shrinks the delay.
        return AddDelayInfo(new PropertyViewDelayInfo<T>(Time.unscaledTime, delay, value));
    }

    public PropertyViewDelayInfo<T> AddDelayInfo(PropertyViewDelayInfo<T> info) {
        if (_delayInfo.Add(info)) {
            InvokeOnDelayInfosChanged();
        }
        return info;
    }

    public bool RemoveDelayInfo(PropertyViewDelayInfo<T> info) {
        bool result = _delayInfo.Remove(info);
        if (result) {
            InvokeOnDelayInfosChanged();
        }
        return result;
    }

    public void ClearDelayValues() {
        if (_delayInfo.Count > 0) {
            _delayInfo.Clear();
            InvokeOnDelayInfosChanged();
        }
    }

    // events
    public System.Action onDelayInfoChanged;

    public void InvokeOnDelayInfosChanged() {
        if (onDelayInfoChanged != null) {
            onDelayInfoChanged();
        }
    }
    
    // life cycle
    public virtual void Update() {
        _tempInfo.Clear();
        foreach (PropertyViewDelayInfo<T> info in _delayInfo) {
            if (info.Check()) {
                _tempInfo.Add(info);
            }
        }

        if (_tempInfo.Count > 0) {
            foreach (PropertyViewDelayInfo<T> info in _tempInfo) {
                _delayInfo.Remove(info);
            }
            InvokeOnDelayInfosChanged();
        }
    }
}
