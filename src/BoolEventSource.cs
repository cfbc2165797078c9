/*
 * Holds a bool and raises OnValueChanged with the new value only when a set actually changes it.
 */
using System;
using UnityEngine;

public class BoolEventSource : MonoBehaviour
{
    private bool _value;
    
    public event Action<bool> OnValueChanged;

    public bool Value
    {
        get => _value;
        set
        {
            if (_value == value)
                return;

            _value = value;

            OnValueChanged?.Invoke(_value);
        }
    }
}
