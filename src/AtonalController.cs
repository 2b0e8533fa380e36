/*
 * Plays one random clip from the list on Awake or on request.
 */
using System.Collections.Generic;
using UnityEngine;

public class AtonalController : MonoBehaviour
{
    public List<AudioClip> atonals;
    public bool playOnAwake = true;

    void Awake()
    {
        if (playOnAwake)
            PlayAtonal();
    }

    public void PlayAtonal()
    {
        // Integer Random.Range excludes the upper bound.
        int i = Random.Range(0, atonals.Count);
        GetComponent<AudioSource>().PlayOneShot(atonals[i]);
    }
}
