using UnityEngine;
using UnityEngine.Events;

public class CustomDeactivator : MonoBehaviour
{
    public UnityEvent Action;
    public bool StopOnActivate = true;
    private GameObject camera;
    private bool activated;

    private void Awake()
    {
        // Requires a MainCamera-tagged camera when this component wakes.
        camera = Camera.main.gameObject;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Destroy waits for the frame's end, so colliders entering in the same step find the flag set.
        if (camera.transform.position.y > 6.6f && !activated) {
            Action.Invoke();
            if (StopOnActivate) {
                activated = true;
                Destroy(this);
            }
        }
    }
}
