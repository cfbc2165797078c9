using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Event", menuName = "Event/Event")]
public class Event : ScriptableObject
{
    private List<EventListener> listeners = new List<EventListener>();

    public void Occured(bool value)
    {
        // An index loop over the live list; a listener that unregisters during dispatch can shift
        // the list and cause the next listener to be skipped.
        for(int i = 0; i < listeners.Count; i++)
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
