/*
 * Hands out distinct colors from the four-value ColorType enum and tracks which have been taken in
 * a list held by this asset. GetRandomColor and SelectColor add to the list, and ClearList empties
 * it for a new round.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorDetails",menuName = "Nuclear Reaction/ColorInfo")]
public class ColorDetails : ScriptableObject
{
    private List<ColorType> selectedColor = new List<ColorType>();
    public enum ColorType { Red, Blue, Green, Yellow };
    /// <summary>
    /// Despite the name, this picks in a fixed order: it scans Red, Blue, Green, Yellow and returns
    /// and records the first one not in selectedColor. For example, with Blue already taken, the
    /// first call gives Red and the next gives Green.
    /// </summary>
    internal ColorType GetRandomColor()
    {
        Debug.Log("GetRandomColor Called");
        
        foreach (ColorType color in Enum.GetValues(typeof(ColorType)))
        {
            bool alreadySelected = false;
            for(int c1 = 0; c1 < selectedColor.Count; c1++)
            {
                if (selectedColor[c1] == color)
                    alreadySelected = true;
            }
            if (!alreadySelected)
            {
                selectedColor.Add(color);
                return color;
            }
        }
        // Reached only when all four colors are already taken; it logs the taken list and returns
        // Red without recording it.
        Debug.LogError("No Color Found. Returning Red Color ");
        for (int c1 = 0; c1 < selectedColor.Count; c1++)
        {
            Debug.LogError("Selected Color " + c1 +" : " + selectedColor[c1]);
        }

        return ColorType.Red;
    }

    /// <summary>
    /// The int is cast straight to ColorType, so 0 is Red and 3 is Yellow, in declaration order.
    /// </summary>
    internal void SelectColor(int colorNumber)
    {
        selectedColor.Add((ColorType)colorNumber);
    }

    internal void ClearList()
    {
        Debug.LogWarning("Selected Color Clear Called");
        selectedColor.Clear();
    }
}
