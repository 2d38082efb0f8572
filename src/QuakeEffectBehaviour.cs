/*
 * Drives the quake visual and its looping sound on a victim. Start attaches the effect to the
 * body's core transform and posts the loop. FixedUpdate shows the child effect only at 3 or more
 * stacks and destroys the object once the stacks reach zero. OnDisable stops the sound.
 */
using RoR2;
using UnityEngine;

namespace Skarner
{
    internal class QuakeEffectBehaviour : MonoBehaviour
    {
        public GameObject parent;
        CharacterBody body;
        GameObject effect;

        float stopwatch;

        private uint soundID;

        void Awake()
        {
            // The first child is the visible effect. It stays hidden until the stack count reaches
            // 3.
            effect = transform.GetChild(0).gameObject;
            effect.SetActive(false);
        }
        void Start()
        {
            if(parent)
            {
                body = parent.GetComponent<CharacterBody>();

                if(body)
                {
                    transform.parent = body.coreTransform;
                    soundID = AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerP_loop", gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
        void FixedUpdate()
        {
            if (!body)
                return;

            int count = body.GetBuffCount(Prefabs.quake);

            effect.SetActive(count >= 3);

            stopwatch += Time.fixedDeltaTime;
            // The stopwatch only delays the first check. After 0.5 seconds, any tick with zero
            // stacks destroys the effect.
            if(stopwatch > 0.5f && count == 0)
            {
                Destroy(gameObject);
            }
        }
        private void OnDisable()
        {
            AkSoundEngine.StopPlayingID(soundID);
        }
    }
}
