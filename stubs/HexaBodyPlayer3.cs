// Stand-in for the VR body-rig player: a rig that can be locked in place and moved to a spot.
using UnityEngine;

namespace HexabodyVR.PlayerController
{
    public class HexaBodyPlayer3 : MonoBehaviour
    {
        /// <summary>While false, the engine side refuses the player's walking.</summary>
        public bool canMove = true;

        public void MoveToPosition(Vector3 position) => transform.position = position;
    }
}
