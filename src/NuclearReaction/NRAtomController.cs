/*
 * Controls an atom's particle effects. It recolours the child particle systems, and the trail if
 * one is configured, from atomDetails by colour ID: atomsColor for the atom itself and blastColor
 * for its burst. It listens to NRGameBoardManager.PlayerGameStatus only while enabled. When it
 * receives false, it stops the particles, waits briefly, then deactivates and unparents the
 * object.
 */
using System.Collections;

using UnityEngine;

namespace NuclearReaction
{
    public class NRAtomController : MonoBehaviour
    {
        public AtomDetails atomDetails;

        void OnEnable()
        {
            // The subscription is tied to enable and disable, so disabled atoms ignore status
            // changes.
            NRGameBoardManager.PlayerGameStatus += GameStatus;
        }

        void OnDisable()
        {
            NRGameBoardManager.PlayerGameStatus -= GameStatus;
        }

        void GameStatus(bool status)
        {
            // Only a false status triggers the shutdown; true does nothing.
            if (!status)
            {
                StartCoroutine(StopParticle());
            }
        }

        IEnumerator StopParticle()
        {
            ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            int count = particleSystems.Length;

            for (int i = 0; i < count; i++)
            {
                particleSystems[i].Stop();
            }

            // Stop() halts emission by default, so this delay lets live particles fade before the
            // object is hidden and detached from its parent.
            yield return new WaitForSeconds(0.3f);
            gameObject.SetActive(false);
            gameObject.transform.SetParent(null);
        }

        /// <summary>
        /// particleColor[i] is matched to the i-th child system in GetComponentsInChildren order,
        /// so each colour entry needs at least as many particleColor items as there are child
        /// systems. The method returns the same gameObject.
        /// </summary>
        internal GameObject ChangeAtomColor(int colourID)
        {
            ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            int count = particleSystems.Length;

            if (atomDetails.atomsColor[colourID].hasTrail)
            {
                // The TrailRenderer is fetched only when the colour entry says the atom has a
                // trail.
                var trail = gameObject.GetComponent<TrailRenderer>();
                trail.colorGradient = atomDetails.atomsColor[colourID].trailColor;
            }

            for (int i = 0; i < count; i++)
            {
                if (atomDetails.atomsColor[colourID].particleColor[i].changeColorOverLifetime)
                {
                    // Unity particle modules are handles, so setting a property on the local copy
                    // changes the live system.
                    var module = particleSystems[i].colorOverLifetime;
                    module.color = atomDetails.atomsColor[colourID].particleColor[i].colorOverLifetime;
                }

                if (atomDetails.atomsColor[colourID].particleColor[i].changeStartColor)
                {
                    var main = particleSystems[i].main;
                    main.startColor = atomDetails.atomsColor[colourID].particleColor[i].startColor;
                }
            }

            return gameObject;
        }

        /// <summary>
        /// Works like ChangeAtomColor but reads blastColor, touches no trail and returns nothing.
        /// </summary>
        internal void ChangeBurstColor(int colourID)
        {
            ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            int count = particleSystems.Length;

            for (int i = 0; i < count; i++)
            {
                if (atomDetails.blastColor[colourID].particleColor[i].changeColorOverLifetime)
                {
                    var module = particleSystems[i].colorOverLifetime;
                    module.color = atomDetails.blastColor[colourID].particleColor[i].colorOverLifetime;
                }

                if (atomDetails.blastColor[colourID].particleColor[i].changeStartColor)
                {
                    var main = particleSystems[i].main;
                    main.startColor = atomDetails.blastColor[colourID].particleColor[i].startColor;
                }
            }
        }

        internal int GetBlastID()
        {
            return atomDetails.atomId;
        }
    }
}
