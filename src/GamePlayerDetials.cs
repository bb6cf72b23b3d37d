/// <summary>
/// Per-player record kept in GameDetails' list: id, name, colour code, atom, avatar, country code
/// and turn number. It also holds defeated and connection flags whose setters raise static events.
/// </summary>
[System.Serializable]
public class GamePlayerDetials
{
    public delegate void PlayerDefeatTriggeredDelegate(int playerID, bool newVal);
    /// <summary>
    /// Both events are static, so one subscriber hears changes from every player entry and tells
    /// them apart by the playerID argument.
    /// </summary>
    public static event PlayerDefeatTriggeredDelegate PlayerDefeatTriggered;

    public delegate void PlayerConnectionChangedDelegate(int playerID, bool connectionStatus);
    public static event PlayerConnectionChangedDelegate PlayerConnectionChanged;

    public int playerId;
    public string playerName;
    public int playerColor;
    public int atomType;

    public int playerAvatar;
    public int playerCountryCode;
    public int turnNumber;

    /// <summary>
    /// Neither constructor sets panelPosition, so it stays 0 until something else assigns it.
    /// </summary>
    public int panelPosition;

    bool m_isDefeated = false;
    bool m_isActive = false;

    /// <summary>
    /// The short form sets avatar, country code and turn number to 0.
    /// </summary>
    internal GamePlayerDetials(int id, string name, int color, int atomID)
    {
        playerId = id;
        playerName = name;
        playerColor = color;
        atomType = atomID;
        playerAvatar = 0;
        playerCountryCode = 0;
        turnNumber = 0;
    }
    internal GamePlayerDetials(int id, string name, int color, int atomID,int avatarID,int countryCode,int playerTurnNumber)
    {
        playerId = id;
        playerName = name;
        playerColor = color;
        atomType = atomID;
        playerAvatar = avatarID;
        playerCountryCode = countryCode;
        turnNumber = playerTurnNumber;
    }

    public bool IsDefeated {
        get {
            return m_isDefeated;
        }
        // Assigning the current value returns early, so subscribers only hear about real changes.
        // IsActive follows the same rule.
        set {
            if (m_isDefeated == value)
            {
                return;
            }
            m_isDefeated = value;
            if (PlayerDefeatTriggered != null)
            {
                PlayerDefeatTriggered(playerId, m_isDefeated); //call back change gui
            }
        }
    }

    public bool IsActive {
        get {
            return m_isActive;
        }
        set {
            if (m_isActive == value)
            {
                return;
            }
            m_isActive = value;
            if (PlayerConnectionChanged != null)
            {
                PlayerConnectionChanged(playerId, m_isActive); //call back change gui
            }
        }
    }
}
