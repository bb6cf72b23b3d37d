/*
 * Sets up per-player state for a turn wait: totalPlayer flags all marked active, the current
 * player set to 1, and one wait of totalWaitTimePerPlayerFloat seconds started as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NRPlayerWaitTimer : MonoBehaviour {

    public int totalPlayer = 4;
    public float totalWaitTimePerPlayerFloat = 10f;
    private bool[] totalActivePlayer;
    private int currentPlayer;
    private WaitForSeconds totalWaitTimePerPlayer;
    private IEnumerator playerWaitTime;

    // Use this for initialization
    private void Start() {
        totalActivePlayer = new bool[totalPlayer];
        for (int i = 0; i < totalPlayer; i++) {
            totalActivePlayer[i] = true;
        }

        // Built once here so the same wait object can be reused instead of allocated per wait.
        totalWaitTimePerPlayer = new WaitForSeconds(totalWaitTimePerPlayerFloat);
        currentPlayer = 1;

        playerWaitTime = PlayerWaitTimer();
        StartCoroutine(playerWaitTime);
    }

    private IEnumerator PlayerWaitTimer() {
        yield return totalWaitTimePerPlayer;
    }
}
