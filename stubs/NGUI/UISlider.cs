// Stand-in for NGUI's UISlider: a value from 0 to 1 whose change runs its onChange list.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private float _value = 1f;

    public float value
    {
        get { return _value; }
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (_value == clamped)
            {
                return;
            }
            _value = clamped;
            EventDelegate.Execute(onChange);
        }
    }
}
