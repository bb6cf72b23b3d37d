/*
 * Shop screen that previews each atom kind in cellDetails. At Awake it builds one hidden atom
 * object and one hidden blast object per entry under atomHolder. After that, only the entry at
 * currentIndex is shown. Next and Back move through the entries with wraparound, playing the old
 * entry's blast as it hides, and RefreshShop then updates the texts, the button label and the
 * visible atom. The action button either saves the choice to PlayerDetails and returns to the main
 * menu, or starts a purchase for a locked atom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;
using DoozyUI;

public class ShopManager : MonoBehaviour
{
    public CellDetails cellDetails;
    public PlayerDetails playerDetails;
    public Purchaser purchaser;

    public TextMeshProUGUI atomNameText;
    public TextMeshProUGUI atomDescriptionText;

    public Transform atomHolder;

    /// <summary>
    /// Both lists run parallel to cellDetails.atomDetails: element i of each is the preview for
    /// entry i.
    /// </summary>
    List<GameObject> atomObjects = new List<GameObject>();
    List<GameObject> blastObjects = new List<GameObject>();

    static Vector3 zeroVector = Vector3.zero;
    static Quaternion identityQuaternion = Quaternion.identity;

    public TextMeshProUGUI buttonText;
    public TextMeshProUGUI currentAtomText;

    int currentIndex;
    /// <summary>
    /// Index into each entry's atomsColor and blastColor arrays. It starts at 0 and only changes
    /// through ColorChanged; it is not read from PlayerDetails.PlayerColor.
    /// </summary>
    int currentColor;
    int totalLength;

    public void Awake()
    {
        totalLength = cellDetails.atomDetails.Length;
        for (int i = 0; i < totalLength; i++)
        {
            atomObjects.Add(Instantiate(cellDetails.atomDetails[i].atomPrefab, zeroVector, identityQuaternion, atomHolder));
            blastObjects.Add(Instantiate(cellDetails.atomDetails[i].blastPrefab, zeroVector, identityQuaternion, atomHolder));
            // Instantiate with a parent puts the object at world zero, so the local position is
            // reset to place it exactly on atomHolder.
            atomObjects[i].transform.localPosition = zeroVector;
            blastObjects[i].transform.localPosition = zeroVector;
            atomObjects[i].transform.localScale = cellDetails.atomDetails[i].shopAtomScale;
            blastObjects[i].transform.localScale = cellDetails.atomDetails[i].shopBlastScale;
            // At this point colour set 0 is applied, since currentColor has not been changed yet.
            ChangeParticleSystemColor(atomObjects[i], 0, i);
            ChangeParticleSystemColor(blastObjects[i], 1, i);
            atomObjects[i].SetActive(false);
            blastObjects[i].SetActive(false);
        }
    }

    public void OnEnable()
    {
        // Opening the shop starts on the saved atom. The colours keep whatever ColorChanged last
        // set.
        currentIndex = playerDetails.SelectedAtom;
        RefreshShop();
    }

    public void NextButton()
    {
        StopCurrentAtom();
        // Wraps around: with 5 atoms, index 4 goes to 0, and in BackButton, 0 goes to 4.
        if(currentIndex == totalLength - 1)
        {
            currentIndex = 0;
        }
        else
        {
            currentIndex += 1;
        }
        RefreshShop();
    }

    public void BackButton()
    {
        StopCurrentAtom();
        if (currentIndex == 0)
        {
            currentIndex = totalLength - 1;
        }
        else
        {
            currentIndex -= 1;
        }
        RefreshShop();
    }

    /// <summary>
    /// Must run before currentIndex moves, because it acts on the entry being left: its blast plays
    /// once and then hides, and its atom hides at once.
    /// </summary>
    public void StopCurrentAtom()
    {
        StartCoroutine(DisableBlastWithOver(blastObjects[currentIndex]));
        atomObjects[currentIndex].SetActive(false);
    }
    public void ButtonClicked()
    {
        // In debug mode any atom can be selected, whatever its lock status.
        if (NRSettingMenu.DebuggableMode)
        {
            playerDetails.SelectedAtom = currentIndex;
            UIManager.HideUiElement("ShopMenu", "Nuclear Reaction");
            UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
        }
        else
        {
            switch (cellDetails.atomDetails[currentIndex].lockStatus)
            {
                case AtomDetails.AtomLockStatus.Locked:
                    // The purchaser receives a 1-based number: the third atom, at index 2, is
                    // bought as 3.
                    purchaser.BuyAtom(currentIndex + 1);
                    break;
                default:
                    playerDetails.SelectedAtom = currentIndex;
                    UIManager.HideUiElement("ShopMenu", "Nuclear Reaction");
                    UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
                    break;
            }
        }
        
    }

    /// <summary>
    /// Shows the object, plays the ParticleSystem on its root and hides the object again after
    /// main.duration seconds. Particles still alive at that moment vanish with it. The root object
    /// must carry a ParticleSystem.
    /// </summary>
    IEnumerator DisableBlastWithOver(GameObject particleSystemObject)
    {
        particleSystemObject.gameObject.SetActive(true);
        ParticleSystem tempParticleSystem = particleSystemObject.GetComponent<ParticleSystem>();
        tempParticleSystem.Play();
        float tempWaitTime = tempParticleSystem.main.duration;
        yield return new WaitForSeconds(tempWaitTime);
        particleSystemObject.SetActive(false);
    }

    public void ColorChanged(int newColor)
    {
        // Repaints every preview, hidden ones too, so the next atom shown already has the colour.
        // newColor must be a valid index into every entry's colour arrays.
        currentColor = newColor;
        MasterAudio.PlaySoundAndForget("Click");
        for(int i = 0; i < totalLength; i++)
        {
            ChangeParticleSystemColor(atomObjects[i], 0, i);
            ChangeParticleSystemColor(blastObjects[i], 1, i);
        }
    }

    /// <summary>
    /// objectType 0 applies the atom colour set, trail included, and 1 applies the blast set; any
    /// other value does nothing. The particleColor entries pair by position with the systems from
    /// GetComponentsInChildren, which includes the root and follows hierarchy order. Each array
    /// therefore needs at least one entry per system, in that order.
    /// </summary>
    public void ChangeParticleSystemColor(GameObject particleSystemObject, int objectType,int cellDetailIndex)
    {
        ParticleSystem[] tempParticleSystemArray = particleSystemObject.GetComponentsInChildren<ParticleSystem>();
        int particlesystemLenght = tempParticleSystemArray.Length;
        switch (objectType)
        {
            case 0:
                // The TrailRenderer is looked up on the root object only.
                if (cellDetails.atomDetails[cellDetailIndex].atomsColor[currentColor].hasTrail)
                {
                    TrailRenderer tempTrailrenderer = particleSystemObject.GetComponent<TrailRenderer>();
                    tempTrailrenderer.colorGradient = cellDetails.atomDetails[cellDetailIndex].atomsColor[currentColor].trailColor;
                }
                for (int i = 0; i < particlesystemLenght; i++)
                {
                    if (cellDetails.atomDetails[cellDetailIndex].atomsColor[currentColor].particleColor[i].changeColorOverLifetime)
                    {
                        var col = tempParticleSystemArray[i].colorOverLifetime;
                        Gradient grad = cellDetails.atomDetails[cellDetailIndex].atomsColor[currentColor].particleColor[i].colorOverLifetime;
                        col.color = grad;
                    }
                    if (cellDetails.atomDetails[cellDetailIndex].atomsColor[currentColor].particleColor[i].changeStartColor)
                    {
                        var main = tempParticleSystemArray[i].main;
                        main.startColor = cellDetails.atomDetails[cellDetailIndex].atomsColor[currentColor].particleColor[i].startColor;
                    }
                }
                break;
            case 1:
                for (int i = 0; i < particlesystemLenght; i++)
                {
                    if (cellDetails.atomDetails[cellDetailIndex].blastColor[currentColor].particleColor[i].changeColorOverLifetime)
                    {
                        var col = tempParticleSystemArray[i].colorOverLifetime;
                        Gradient grad = cellDetails.atomDetails[cellDetailIndex].blastColor[currentColor].particleColor[i].colorOverLifetime;
                        col.color = grad;
                    }
                    if (cellDetails.atomDetails[cellDetailIndex].blastColor[currentColor].particleColor[i].changeStartColor)
                    {
                        var main = tempParticleSystemArray[i].main;
                        main.startColor = cellDetails.atomDetails[cellDetailIndex].blastColor[currentColor].particleColor[i].startColor;
                    }
                }
                break;
            default:
                break;
        }

    }
    public void BurstButton()
    {
        StartCoroutine(DisableBlastWithOver(blastObjects[currentIndex]));
    }
    public void ShopClosed()
    {
        atomObjects[currentIndex].SetActive(false);
    }

    internal void RefreshShop()
    {
        Debug.Log("Current Index: " + currentIndex);
        // The counter is 1-based: index 0 of 6 atoms reads "1/6".
        currentAtomText.text = (currentIndex + 1).ToString() + "/" + totalLength.ToString();
        atomNameText.text = cellDetails.atomDetails[currentIndex].atomName;
        atomDescriptionText.text = cellDetails.atomDetails[currentIndex].atomDescription;
        // In debug mode a locked atom gets the same Select or Selected label as an unlocked one.
        // Otherwise a locked atom shows its price followed by "$".
        if (NRSettingMenu.DebuggableMode)
        {
            switch (cellDetails.atomDetails[currentIndex].lockStatus)
            {
                case AtomDetails.AtomLockStatus.Unlocked:
                    if (currentIndex == playerDetails.SelectedAtom)
                    {
                        buttonText.text = "Selected";
                    }
                    else
                    {
                        buttonText.text = "Select";
                    }
                    break;
                case AtomDetails.AtomLockStatus.Locked:
                    if (currentIndex == playerDetails.SelectedAtom)
                    {
                        buttonText.text = "Selected";
                    }
                    else
                    {
                        buttonText.text = "Select";
                    }
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (cellDetails.atomDetails[currentIndex].lockStatus)
            {
                case AtomDetails.AtomLockStatus.Unlocked:
                    if (currentIndex == playerDetails.SelectedAtom)
                    {
                        buttonText.text = "Selected";
                    }
                    else
                    {
                        buttonText.text = "Select";
                    }
                    break;
                case AtomDetails.AtomLockStatus.Locked:
                    buttonText.text = cellDetails.atomDetails[currentIndex].atomPriceUSD.ToString() + "$";
                    break;
                default:
                    break;
            }
        }
        // Only the atom is shown; its blast appears only through StopCurrentAtom or BurstButton.
        atomObjects[currentIndex].SetActive(true);
    }
}
