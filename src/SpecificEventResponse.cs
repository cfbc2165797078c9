/*
 * Pairs an Event asset with the responses for its true and false values.
 */
using UnityEngine;
using UnityEngine.Events;
[System.Serializable]
public class SpecificEventResponse
{
    public Event Event;
    public UnityEvent ResponseOnTrue;
    public UnityEvent ResponseOnFalse;
}
