/*
 * Builds two button grids at startup from messagingDetails: one of text messages and one of
 * emoticons. Items are placed into horizontal row prefabs, and a new row starts every
 * messageHoldPerGroup or smielyHoldPerGroup items. The last row is then padded with blank holders
 * so it is full. Each holder gets its array index so that a click can refer back to that entry.
 */
using NuclearReaction;


using UnityEngine;

public class MessageController : MonoBehaviour
{
    public MessagingDetails messagingDetails;

    public Transform messageVertialLayoutGroup;
    public GameObject blackMessageHolder;
    public GameObject messageHolder;
    public GameObject messageHolderHorizontalGroup;
    public int messageHoldPerGroup = 2;

    public Transform smielyVertialLayoutGroup;
    public GameObject blackSmielyHolder;
    public GameObject smielyHolder;
    public GameObject smielyHolderHorizontalGroup;
    public int smielyHoldPerGroup = 4;

    void Start()
    {
        InitializeMessagingSystem();
        InitializeEmojiSystem();
    }

    void InitializeMessagingSystem()
    {
        GameObject horizontalGroup = null;
        GameObject tempHolder = null;

        int totalMessage = messagingDetails.messageObjects.Length;

        for (int i = 0; i < totalMessage; i++)
        {
            // A row starts at each multiple of the group size; with size 2, items 0, 2 and 4 each
            // open a row.
            if (i % messageHoldPerGroup == 0)
            {
                horizontalGroup = Instantiate(messageHolderHorizontalGroup, messageVertialLayoutGroup);
            }

            tempHolder = Instantiate(messageHolder, horizontalGroup.transform);

            tempHolder.GetComponent<MessagePanelManager>().SetMessagePanel(i, messagingDetails.messageObjects[i].playerMessage);
        }

        // Pads the last row until the count is a multiple of the group size. With 5 messages and
        // size 2, one blank is added; with 4, none.
        for(int i = 0; ((i + totalMessage) % messageHoldPerGroup) != 0; i++)
        {
            Instantiate(blackMessageHolder, horizontalGroup.transform);
        }
    }

    void InitializeEmojiSystem()
    {
        GameObject horizontalGroup = null;
        GameObject tempHolder = null;

        int totalMessage = messagingDetails.emoticonObjects.Length;

        for (int i = 0; i < totalMessage; i++)
        {
            if (i % smielyHoldPerGroup == 0)
            {
                horizontalGroup = Instantiate(smielyHolderHorizontalGroup, smielyVertialLayoutGroup);
            }

            tempHolder = Instantiate(smielyHolder, horizontalGroup.transform);

            tempHolder.GetComponent<SmielyPanelManager>().SetSmiely(messagingDetails.emoticonObjects[i].emoticonImage, i);
        }

        // Same padding for emoticons: 6 emoticons with size 4 get two blanks.
        for (int i = 0; ((i + totalMessage) % smielyHoldPerGroup) != 0; i++)
        {
            Instantiate(blackSmielyHolder, horizontalGroup.transform);
        }
    }
}
