// Stand-in for the Energy Bar Toolkit asset's EnergyBar: plain, not the vendor's code.
// Nothing is drawn: the bar keeps its values.
using UnityEngine;

public class EnergyBar : MonoBehaviour
{
    public int valueCurrent = 100;
    public int valueMax = 100;

    public void SetValueCurrent(int value)
    {
        valueCurrent = value;
    }
}
