/*
 * Counts SortYellow-tagged colliders near this object on each press and reports the count to the
 * controller.
 */
using UnityEngine;

public class TrayChecker : MonoBehaviour
{
    public TrayGameController _tgc;

    public void OnPress()
    {
        int counter = 0;
        // Half-extents of 0.2 make an axis-aligned box 0.4 units wide on each side.
        Collider[] colliders = Physics.OverlapBox(transform.position, Vector3.one*0.2f);
        foreach (Collider col in colliders)
         {
            if (col.tag == "SortYellow")
            {
                counter++;
            }
        }
        Debug.Log(counter);
        _tgc.OnPress(counter);
    }
}
