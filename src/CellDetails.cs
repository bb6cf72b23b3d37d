/*
 * Defines an asset of cell tuning values: the available atom skins, atom offsets for cells holding
 * one, two or three atoms, and shake, rotation and timing settings at three levels.
 */
using DG.Tweening;
using UnityEngine;


[CreateAssetMenu(fileName = "CellDetails", menuName = "Nuclear Reaction/CellInfo")]
public class CellDetails : ScriptableObject {
	
    public AtomDetails[] atomDetails;

    public CellTransforms singleAtom;

    public ShakeEffect lowShake;
    public ShakeEffect mediumShake;
    public ShakeEffect highSkake;
    public float lowRotation;
    public float mediumRotation;
    public float highRotation;
    public float cellMoveTime = 0.5f;

    /// <summary>
    /// Lengths 2 and 3 are only defaults for a new asset, and saved inspector data replaces them.
    /// </summary>
    public CellTransforms[] twoAtoms = new CellTransforms[2];
	public CellTransforms[] threeAtoms = new CellTransforms[3];

    public float atomsInternalMoveSpeed = 1f;
}

[System.Serializable]
public class CellTransforms
{
    public float x;
    public float y;
    public float z;
}

[System.Serializable]
public class ShakeEffect
{
    public float shakeAmount;
    public int skipShake;
}
