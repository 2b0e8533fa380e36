using UnityEngine;
using UnityEngine.Events;

public class TriggerActivator : MonoBehaviour
{

    public UnityEvent Action;
    public bool StopOnActivate = true;

    private void OnTriggerEnter(Collider other)
    {
        Action.Invoke();
        if(StopOnActivate)
        {
            // Removes only this component, so the event fires once; the GameObject stays.
            Destroy(this);
        }
    }
}
