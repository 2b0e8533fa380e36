/*
 * Compares each entering collider's tag with correctTag, invokes OnCorrect or OnIncorrect to
 * match, and destroys the entering object in both cases.
 */
using UnityEngine;
using UnityEngine.Events;
public class SortTower : MonoBehaviour
{
    public string correctTag;
    public UnityEvent OnCorrect;
    public UnityEvent OnIncorrect;
    private void OnTriggerEnter(Collider other) {
        if(other.gameObject.tag == correctTag){
            Debug.Log("True");
            OnCorrect.Invoke();
        }else{
            Debug.Log("False");
            OnIncorrect.Invoke();

        }
        Destroy(other.gameObject);
    }
}
