/*
 * Defines an atom skin as an editable asset: atom and blast prefabs with separate board and shop
 * scales, colour overrides for their particle systems, a lock state and a USD price. Purchaser
 * changes lockStatus when a purchase is processed.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "AtomDetails", menuName = "Nuclear Reaction/AtomInfo")]
public class AtomDetails : ScriptableObject
{
    public enum AtomLockStatus {
        Locked = 0, Unlocked
    }
    /// <summary>
    /// New assets start unlocked, even though Locked is the enum's zero value.
    /// </summary>
    public AtomLockStatus lockStatus = AtomLockStatus.Unlocked;

    public int atomId;
    public string atomName;
    public string atomDescription;

    /// <summary>
    /// The order matches the colour codes 0 to 3 that BoardTemplates turns into red, blue, green
    /// and yellow panel and grid colours.
    /// </summary>
    public enum PlayerColor
    {
        Red = 0,
        Blue,
        Green,
        Yellow
    }

    public GameObject atomPrefab;
    public Vector3 atomScale;
    public Vector3 shopAtomScale;
    public ParticleSystemColor[] atomsColor;

    public GameObject blastPrefab;
    public Vector3 blastScale;
    public Vector3 shopBlastScale;
    public ParticleSystemColor[] blastColor;

	public float atomPriceUSD;
}

[System.Serializable]
public class ParticleSystemColor
{
    public bool hasTrail;
    public Gradient trailColor;
    public ParticleColor[] particleColor;

    /// <summary>
    /// Colours for one child particle system, matched by position.
    /// </summary>
    [System.Serializable]
    public class ParticleColor
    {
        public bool changeColorOverLifetime;
        public Gradient colorOverLifetime;
        public bool changeStartColor;
        public Color startColor;
    }
}
