/*
 * Holds a value with the unscaled time it became active and a delay; Check turns true once
 * Time.unscaledTime reaches their sum, e.g. active 10 plus delay 2.5 expires at 12.5.
 */
using UnityEngine;

public class PropertyViewDelayInfo<T> {
    private float _activeTime;
    private float _delayTime;
    private T _value;

    public PropertyViewDelayInfo(float activeTime, float delayTime, T value) {
        this._activeTime = activeTime;
        this._delayTime  = delayTime;
        this._value      = value;
    }

    public bool Check() {
        return Time.unscaledTime >= _activeTime + _delayTime;
    }

    public T Value {
        get {
            return _value;
        }
    }
}
