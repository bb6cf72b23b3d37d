using UnityEngine;


[CreateAssetMenu(fileName = "FlagDetails", menuName = "Nuclear Reaction/FlagInfo")]
public class FlagDetails : ScriptableObject
{
    public FlagClass[] flags;
}
