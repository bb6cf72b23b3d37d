/*
 * Tests Google Play real-time messaging. HighQualityMessagingSystem encodes "TM" as UTF-8 and
 * starts a coroutine that resends it reliably to playerID until playerMessageRecieved becomes
 * true. It also subscribes handlers to the reliable-sent and reliable-delivered events. OnDestroy
 * removes those handlers again.
 */
using SA.Common.Pattern;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class MultiplayerSearchTesting : MonoBehaviour
{
    /// <summary>
    /// Percentage, limited to 0–100 in the Inspector.
    /// </summary>
    [Range(0,100)]
    public float sameRandomChance = 0;

    List<int> messageIDRecieved = new List<int>();
    int[] playerRandomNumber;
    bool[] playerReady;
    string playerID;

    int messageID = 0;
    bool playerMessageRecieved = false;

    UTF8Encoding encoding = new UTF8Encoding();

    [Range(0, 100)]
    public float messageSucessRate = 100;
    public int totalConnectedPlayers = 4;

    public void HighQualityMessagingSystem()
    {
        string message = "TM";
        byte[] data = encoding.GetBytes(message);

       StartCoroutine(SendMessageUntilConfirmationRecieved(data, playerID));
        // Removing the handlers before adding them keeps repeated calls from registering the same
        // handler twice.
        GooglePlayRTM.ActionReliableMessageSent -= MessageSendReport;
        GooglePlayRTM.ActionReliableMessageDelivered -= MessageDeliverdReport;
        GooglePlayRTM.ActionReliableMessageSent += MessageSendReport;
        GooglePlayRTM.ActionReliableMessageDelivered += MessageDeliverdReport;
    }

    void OnDestroy()
    {
        // Unsubscribes so the static events stop calling this component once it is destroyed.
        GooglePlayRTM.ActionReliableMessageSent -= MessageSendReport;
        GooglePlayRTM.ActionReliableMessageDelivered -= MessageDeliverdReport;
    }

    void MessageDeliverdReport(GP_RTM_ReliableMessageDeliveredResult result)
    {
    }

    void MessageSendReport(GP_RTM_ReliableMessageSentResult result)
    {       
    }

    /// <summary>
    /// Resends the packet reliably to playerID every 0.5 s until playerMessageRecieved turns
    /// true. The wait comes before each send.
    /// </summary>
    IEnumerator SendMessageUntilConfirmationRecieved(byte[] data, string playerID)
    {
        while (!playerMessageRecieved)
        {
            yield return new WaitForSeconds(0.5f);
            GooglePlayRTM.Instance.SendDataToPlayers(data, GP_RTM_PackageType.RELIABLE, playerID);
        }

    }

}
