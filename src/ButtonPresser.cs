/*
 * Invokes OnPress whenever any collider enters this object's trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class ButtonPresser : MonoBehaviour
{
    public UnityEvent OnPress;

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Pressed");
        OnPress.Invoke();
    }
}
