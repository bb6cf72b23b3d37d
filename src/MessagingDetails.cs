/*
 * Asset holding two arrays filled in the inspector: chat messages, each a text with a
 * MessageTypeEnum tag, and emoticons, each pairing a sprite with a GameObject.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MessageDetails", menuName = "Nuclear Reaction/MessageInfo")]
public class MessagingDetails : ScriptableObject
{
    public MessageClass[] messageObjects;
    public EmoticonClass[] emoticonObjects;
}

[System.Serializable]
public class MessageClass
{
    public enum MessageTypeEnum
    {
        Laugh,
        Angry,
        Consufed,
        DYKTW,
        Bye,
        Happy,
        Gibbrish,
        Crazy,
        Pissed
    }

    public string playerMessage;
    public MessageTypeEnum messageType;
}

[System.Serializable]
public class EmoticonClass
{
    public Sprite emoticonImage;
    public GameObject emoticonGameObject;
}
