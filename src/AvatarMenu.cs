/*
 * Profile editor panel that fills a country dropdown from FlagDetails and a grid of avatar buttons
 * from AvatarDetails, then writes the player's choices into PlayerDetails. Every name, avatar or
 * country change is recorded through AnalyticsManager and pushed to GameSparks. Start builds both
 * lists and hooks up the name field, and OnEnable shows the stored avatar and country each time
 * the panel opens. Avatar buttons are AvatarUpdater components that call back into AvatarChanged
 * with their index.
 */
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using System;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using TMPro;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class AvatarMenu : MonoBehaviour
{
	public AvatarDetails avatarImages;
	public FlagDetails flagDetials;
	public PlayerDetails playerDetails;
	public TMP_Dropdown CountryList;
	public TMP_InputField InputNameField;
	public Image selectedAvatarImage;
	public RectTransform avatarVerticalLayoutRect;
	public RectTransform avatarContentRect;
	public GameObject avatarHorizontalPanel;
	public GameObject avatarHolder;
	/// <summary>
	/// Height in layout units of one avatar row, used to size the scrolling content.
	/// </summary>
	private const int panelVertialSize = 70;

	#region UnityBuiltInCallbacks

	void Start()
	{
		InitializeCountryList();
		InitializeAvatarList();
		InputNameField.onEndEdit.AddListener(NameChanged);
	}



	/// <summary>
	/// OnEnable runs before Start on first activation, so at that point the dropdown listener is
	/// not yet added. On later openings, assigning a different value fires SetCountry, which logs
	/// and sends the country again.
	/// </summary>
	void OnEnable()
	{
		selectedAvatarImage.sprite = avatarImages.avatarSprite[playerDetails.AvatarNumber];
		CountryList.value = playerDetails.PlayerCountryIndex;
	}

	//Used by Button to remove the Text in the Input Name Field
	public void RemoveInputFieldText()
	{
		InputNameField.text = string.Empty;
	}

	//Revert the flag back to original flag
	public void ResetFlag()
	{
		// If the dropdown shows another country, assigning the stored index fires onValueChanged
		// and so runs SetCountry with that index.
		CountryList.value = playerDetails.PlayerCountryIndex;
	}


	#endregion
	void NameChanged(string newName)
	{
		// An empty result, for example after RemoveInputFieldText, leaves the stored name
		// unchanged and sends nothing.
		if (newName != string.Empty)
		{
			playerDetails.PlayerName = newName;
			Debug.Log("Name Changed " + newName);
			AnalyticsManager.Instance().PlayerNameModified(newName);
			GSSendPlayerName();
		}
	}

	public void AvatarChanged(int newNumber)
	{
		// newNumber indexes avatarSprite directly, so it must be one of the indices handed out in
		// InitializeAvatarList.
		playerDetails.AvatarNumber = newNumber;
		selectedAvatarImage.sprite = avatarImages.avatarSprite[newNumber];
		AnalyticsManager.Instance().PlayerAvatarChanged(newNumber);
		Debug.Log("Avatar Changed " + newNumber);
		// Sends the avatar and country IDs together, as GSSendPlayerInfo does on every change.
		GSSendPlayerInfo();
		MasterAudio.PlaySoundAndForget("Click");
	}

	//Initializes the Player Avatar Panel. It adds the avatar to Horizontal Panel
	void InitializeAvatarList()
	{
		int maxCount = avatarImages.avatarSprite.Length;
		GameObject horizontalPanel = null;
		GameObject holder = null;
		// Rows are rounded up, so a part-filled last row counts. For example, 10 sprites give 9
		// avatars and 8 sprites give 7, both 3 rows and a height of 210.
		float totalVertialSize = (maxCount + 1) / 3 * panelVertialSize;
		avatarContentRect.sizeDelta = new Vector2(0, totalVertialSize);
		// Starts at 1, so sprite 0 is never offered as a button; a new row opens at i = 1, 4, 7
		// and so on.
		for (int i = 1; i < maxCount; i++)
		{
			if (i % 3 == 1)
			{
				horizontalPanel = Instantiate(avatarHorizontalPanel, avatarVerticalLayoutRect);
			}

			holder = Instantiate(avatarHolder, horizontalPanel.transform);
			holder.GetComponent<AvatarUpdater>().SetImage(avatarImages.avatarSprite[i], i, this);
		}
		// Fills the last row up to three holders.
		for (int j = 0; j < (3 - (maxCount - 1) % 3) % 3; j++)
		{
			// With 8 sprites, 7 avatars leave 1 in the last row, so (3 - 1) % 3 = 2 empty holders
			// are added; with 10 sprites the last row is full and none are added.
			holder = Instantiate(avatarHolder, horizontalPanel.transform);
			holder.GetComponentInChildren<Transform>().gameObject.SetActive(false);
		}
	}

	//Gets the flag sprites from Flags Details and Initializes the Country List 
	void InitializeCountryList()
	{
		int maxCount = flagDetials.flags.Length;
		CountryList.options.Clear();
		List<TMP_Dropdown.OptionData> temp_Option_Data_List = new List<TMP_Dropdown.OptionData>();
		CountryList.onValueChanged.AddListener(SetCountry);

		for (int i = 0; i < maxCount; i++)
		{
			// Options are added in flag array order, so a dropdown index is also an index into
			// flagDetials.flags, which SetCountry relies on.
			temp_Option_Data_List.Add(new TMP_Dropdown.OptionData(flagDetials.flags[i].flagName, flagDetials.flags[i].flagSprite));
		}
		CountryList.AddOptions(temp_Option_Data_List);
	}

	//Callback from the country list. Used to set the country flag in main menu.
	void SetCountry(int flagIndex)
	{
		playerDetails.PlayerCountryIndex = flagIndex;
		AnalyticsManager.Instance().CountryModified(flagDetials.flags[flagIndex].flagName);
		Debug.Log("Country Changed " + flagIndex);
		GSSendPlayerInfo();
		MasterAudio.PlaySoundAndForget("Click");
	}

	private void GSSendPlayerName()
	{
		// The response arrives asynchronously, and errors are only logged, so the local name stays
		// changed either way.
		new ChangeUserDetailsRequest().SetDisplayName(playerDetails.PlayerName).Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.Log(response.Errors.JSON);
			}
			else
			{
				Debug.Log("Display Name Changed");
			}
		});
	}

	private void GSSendPlayerInfo()
	{
		// Both IDs go in one INFO object under the Set_Player_Info event key, whichever of them
		// changed.
		GSRequestData data = new GSRequestData();

		data.AddNumber("AvatarID", playerDetails.AvatarNumber);
		data.AddNumber("CountryID", playerDetails.PlayerCountryIndex);

		new LogEventRequest().SetEventKey("Set_Player_Info").SetEventAttribute("INFO", data).Send((response) =>
		{
			if (!response.HasErrors)
			{
				Debug.Log("Player Info Send ");
			}
			else
			{
				Debug.Log("Error Saving Player Info: " + response.Errors);
			}
		});
	}

	public void SendGameSparksDetails()
	{
		GSSendPlayerName();
		GSSendPlayerInfo();
	}


	private void GetPlayerInfo()
	{
		new LogEventRequest().SetEventKey("Get_Player_Info").Send((response) =>
		{
			if (!response.HasErrors)
			{
				Debug.Log("Player Info Recieved");
				// The received values are only logged; PlayerDetails is not updated from them.
				GSData data = response.ScriptData.GetGSData("INFO");
				Debug.Log("Player Avatar ID: " + data.GetInt("AvatarID"));
				Debug.Log("Player Country ID: " + data.GetInt("CountryID"));
			}
			else{
				Debug.Log("Error Player Info Not Recieved: " + response.Errors);
			}
		});

		new AccountDetailsRequest().Send((response) =>
		{
			if (response.HasErrors)
			{
				Debug.Log("Error Dispaly Name Not Recieved: " + response.Errors.JSON);
			}
			else
			{
				Debug.Log("Display Name: " + response.DisplayName);
			}
		});

	}


}
