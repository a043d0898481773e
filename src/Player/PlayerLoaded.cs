/*
 * Game event carrying the player's game object once it exists in the scene.
 */
using Assets.Scripts.Application.Event;
using UnityEngine;

namespace Assets.Scripts.Player
{
    public class PlayerLoaded : GameEvent
    {
        public GameObject Player { get; private set; }

        public PlayerLoaded(GameObject player)
        {
            Player = player;
        }
    }
}
