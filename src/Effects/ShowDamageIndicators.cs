using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    //Activates damage indicators when a player is signalled by the Charcter Vitals class that it has taken a hit
    public class ShowDamageIndicators : HorseBehaviour, EventListener<PlayerLoaded>
    {
        //These indicators are controlled from this component on initial player load
        public FadeOut forward;
        public FadeOut back;
        public FadeOut left;
        public FadeOut right;

        protected override void Awake()
        {
            EventManager.RegisterListener(this);
        }

        //Show indicator, using the strike direction to select an indicator to fade
        private void HandleDamage(StrikeInfo strike)
        {
            // Hit direction is judged against the camera's facing, not the character's.
            Vector3 forward = Camera.main.transform.forward; //Direction we are facing
            Vector3 strikeDir = strike.Direction;            //Direction the strike came from

            //Player facing forward desired - have exclusive orientation
            float angle = Vector3.Angle(forward, strikeDir);
            //Orientation is either 0 (head on), 90 (side on), or 180 (from behind).
            //Strikes from the front are off by 180 by nature of our strike info

            if (angle < 45) //If close to 180, player is being struck in the back
            {
                back.gameObject.SetActive(true);
                back.resetTransparancy();
            }
            else if (angle < 135) //If close to ninety, player is being struck from side, so we have to determine if its from the left or right
            {
                // This is the camera's right for a level forward; the sign choice below sets which
                // indicator is shown.
                Vector3 left = Vector3.Cross(Vector3.up, forward);
                // A strike exactly along forward gives a dot of 0, and Sign returns 1 for 0, so
                // ties go left.
                float leftOrRight = Mathf.Sign(Vector3.Dot(strikeDir, left));
                if (leftOrRight > 0) //Dot lands positive from the left
                {
                    this.left.gameObject.SetActive(true);
                    this.left.resetTransparancy();
                }
                else
                {
                    right.gameObject.SetActive(true);
                    right.resetTransparancy();
                }
            }
            else //Player facing head on - could only be hit from the back during a cutscene
            {
                this.forward.gameObject.SetActive(true);
                this.forward.resetTransparancy();
            }
        }

        public void HandleEvent(PlayerLoaded evt)
        {
            Character character = evt.Player.GetComponent<Character>();
            // Listeners are added on each PlayerLoaded and never removed, so reloading the same
            // player stacks handlers.
            character.events.damagedEvents.AddListener(HandleDamage);
        }
    }
}
