using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Event", menuName = "Event/Event")]
public class Event : ScriptableObject
{
    private List<EventListener> listeners = new List<EventListener>();

    public void Occured(bool value)
    {
        // Walks the live list from the end, so a listener that unregisters during dispatch shifts
        // only the listeners already called.
        for(int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventOccurs(this, value);
        }
    }

    public void RegisterListener(EventListener listener) 
    { 
        // Registering the same listener twice is ignored, so it is never called twice per event.
        if (!listeners.Contains(listener))
            listeners.Add(listener); 
    }

    public void UnregisterListener(EventListener listener) 
    { 
        if (listeners.Contains(listener))
            listeners.Remove(listener); 
    }
}
