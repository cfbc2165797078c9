/*
 * Registers this component with every event in its list while it is enabled and unregisters it
 * when disabled, so only active listeners get callbacks. When an event fires with a bool, the
 * matching entry runs its true or false response.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventListener : MonoBehaviour
{
    public List<SpecificEventResponse> eventResponses;

    private void OnEnable()
    {
        if (eventResponses != null)
        {
            foreach (SpecificEventResponse response in eventResponses)
            {
                // Entries with no event assigned are skipped, here and in OnDisable, so a partly
                // filled list does not throw.
                if (response.Event != null)
                {
                    response.Event.RegisterListener(this);
                }
            }
        }
    }

    private void OnDisable()
    {
        if (eventResponses != null)
        {
            foreach (SpecificEventResponse response in eventResponses)
            {
                if (response.Event != null)
                {
                    response.Event.UnregisterListener(this);
                }
            }
        }
    }

    public void OnEventOccurs(Event triggeredEvent, bool value)
    {
        // Find the response for this event
        foreach (SpecificEventResponse response in eventResponses)
        {
            if (response.Event == triggeredEvent)
            {
                if (value)
                {
                    response.ResponseOnTrue.Invoke();
                }
                else
                {
                    response.ResponseOnFalse.Invoke();
                }
                // Only the first matching entry runs; a later entry for the same event is ignored.
                break;
            }
        }
    }
}
