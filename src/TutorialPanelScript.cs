/*
 * ChangePreset copies this panel's presetNo onto the board manager's PresetNumber.
 */
using UnityEngine;
using NuclearReaction;

public class TutorialPanelScript : MonoBehaviour
{
    public NRGameBoardManager gameController;
    public int presetNo;

    public void ChangePreset(bool status)
    {
        gameController.PresetNumber = presetNo;
    }
}
