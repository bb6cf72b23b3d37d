namespace NuclearReaction
{
    /// <summary>
    /// Real-time op codes sent between the players of an online game, and the RTData keys their
    /// packets carry.
    /// </summary>
    public enum gameplayConstants
    {
        GameConnected = 1,
        AllPlayerConnectedInGame,
        PlayerTurn,
        SendMessage,
        SendEmoji,

        RowValue,
        ColumnValue,
        TurnID,
        SmileyNumber,
        SmileyPlayerID
    }
}
