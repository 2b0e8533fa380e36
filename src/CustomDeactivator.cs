using UnityEngine;
using UnityEngine.Events;

public class CustomDeactivator : MonoBehaviour
{
    public UnityEvent Action;
    public bool StopOnActivate = true;
    private GameObject camera;

    private void Awake()
    {
        // Requires a MainCamera-tagged camera when this component wakes.
        camera = Camera.main.gameObject;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (camera.transform.position.y > 6.6f) {
            Action.Invoke();
            if (StopOnActivate)
                Destroy(this);
        }
    }
}
