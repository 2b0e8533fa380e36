/*
 * Runs a counting round: it shows a random target, and when a press reports a count, it returns
 * each listed cube to its starting pose, raises OnWrongCount if the count misses the target, then
 * draws a new target. Start must record the poses before any reset, since ResetCubes reads the
 * saved lists by cube index.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class TrayGameController : MonoBehaviour
{
    public List<GameObject> cubes;
    public TextMeshPro text;
    private List<Vector3> cubePositionsInitial;
    private List<Quaternion> cubeRotationsInitial;
    private int numNeeded;

    public UnityEvent OnWrongCount;

    // Start is called before the first frame update
    void Start()
    {
        SetCubeSpots();
        SetText();
    }

    private void SetCubeSpots()
    {
        cubePositionsInitial = new List<Vector3>();
        cubeRotationsInitial = new List<Quaternion>();
        for(int i=0; i < cubes.Count;i++)
        {
            cubePositionsInitial.Add(cubes[i].transform.position);
            cubeRotationsInitial.Add(cubes[i].transform.rotation);
        }
    }

    public void OnPress(int numCubes)
    {
        ResetCubes();
        if(numCubes != numNeeded)
        {
            OnWrongCount.Invoke();
        }
        SetText();
    }

    public void ResetCubes()
    {
        for(int i=0; i < cubes.Count;i++)
        {
            cubes[i].transform.position = cubePositionsInitial[i];
            cubes[i].transform.rotation = cubeRotationsInitial[i];
        }
    }

    public void SetText()
    {
        // Integer Random.Range excludes the upper bound, so targets run from 0 to 5.
        numNeeded = Random.Range(0, 6);
        text.text = numNeeded.ToString();
    }
}
