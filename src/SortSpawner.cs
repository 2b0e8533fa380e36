using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns one random prefab from cubeTypes at this transform. cubeTypes must not be empty, or
/// indexing it throws.
/// </summary>
public class SortSpawner : MonoBehaviour
{
    public List<GameObject> cubeTypes;
    [SerializeField] bool isEnd;
    GameObject holder;

    // Start is called before the first frame update
    void Start()
    {
        if(isEnd){
            // An end spawner's cubes share one holder created here, two levels up, so this transform
            // needs a parent and a grandparent.
            holder = new GameObject("Gameobject");
            holder.transform.parent = transform.parent.parent;
        }
        Spawn();
    }

    public void Spawn(){
        int randomIndex = UnityEngine.Random.Range(0, cubeTypes.Count);
        if(isEnd){
            // Each axis gets a scale from 0.5 to 1.5. Cubes still under the holder are rescaled
            // too.
            holder.transform.localScale = new Vector3(UnityEngine.Random.Range(0.5f, 1.5f), UnityEngine.Random.Range(0.5f, 1.5f), UnityEngine.Random.Range(0.5f, 1.5f));
            GameObject newObject = Instantiate(cubeTypes[randomIndex], transform.position, Quaternion.identity);
            newObject.transform.parent = holder.transform;
            newObject.transform.position = transform.position;
        }else{
            Instantiate(cubeTypes[randomIndex], transform.position, Quaternion.identity);
        }
    }
}
