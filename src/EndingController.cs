/*
 * Locks player movement and raises the end room ten units per second until it passes height zero,
 * then unlocks movement and enables the spawner. Meanwhile a coroutine waits for the audio to
 * finish, deletes all PlayerPrefs and shows the text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HexabodyVR.PlayerController;

public class EndingController : MonoBehaviour
{
    public GameObject endRoom;
    private bool hasLanded;
    public HexaBodyPlayer3 playerController;
    public GameObject spawnerController;
    public GameObject txt;
    public AudioSource audioS;

    void Awake()
    {
        playerController.canMove = false;
        StartCoroutine("timer");
    }

    void Update()
    {
        if (!hasLanded) {
            endRoom.transform.position += new Vector3(0, Time.deltaTime * 10.0f, 0);

            // Snapping to zero drops the last frame's overshoot.
            if (endRoom.transform.position.y > 0.0f) {
                endRoom.transform.position = Vector3.zero;
                playerController.canMove = true;
                hasLanded = true;
                spawnerController.SetActive(true);
            }
        }
    }

    IEnumerator timer()
    {
        yield return new WaitForSeconds(.1f);
        while (audioS.isPlaying)
        {
          yield return null;
        }
        PlayerPrefs.DeleteAll();
        txt.SetActive(true);
        yield return null;
    }
}
