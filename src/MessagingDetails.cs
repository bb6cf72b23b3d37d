using UnityEngine;

/// <summary>
/// Asset listing the message and emoticon entries offered in game.
/// </summary>
[CreateAssetMenu(fileName = "MessageDetails", menuName = "Nuclear Reaction/MessageInfo")]
public class MessagingDetails : ScriptableObject
{
    public MessageClass[] messageObjects;
    public EmoticonClass[] emoticonObjects;
}
