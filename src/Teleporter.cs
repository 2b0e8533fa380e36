/*
 * Moves the object tagged Player, through its HexaBodyPlayer3, to this transform's position.
 */
using UnityEngine;
using HexabodyVR.PlayerController;

public class Teleporter : MonoBehaviour
{
    public void TeleportHere(){
        GameObject.FindGameObjectWithTag("Player").GetComponent<HexaBodyPlayer3>().MoveToPosition(transform.position);
    }
}
