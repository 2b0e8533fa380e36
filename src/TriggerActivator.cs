using UnityEngine;
using UnityEngine.Events;

public class TriggerActivator : MonoBehaviour
{

    public UnityEvent Action;
    public bool StopOnActivate = true;
    private bool activated;

    private void OnTriggerEnter(Collider other)
    {
        // Destroy waits for the frame's end, so colliders entering in the same step find the flag set.
        if(activated)
            return;
        Action.Invoke();
        if(StopOnActivate)
        {
            activated = true;
            // Removes only this component; the GameObject stays.
            Destroy(this);
        }
    }
}
