/*
 * One avatar button: SetImage stores its sprite, index and owning menu, and ChangeAvatar, which
 * needs SetImage first, reports that index back to the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarUpdater : MonoBehaviour{
	public Image avatarImage;
	private AvatarMenu avatarMenu;
  	private int avatarNumber;

	public void SetImage(Sprite image, int number, AvatarMenu avatarMenuRecieved)
	{
		avatarImage.sprite = image;
		avatarNumber = number;
		avatarMenu = avatarMenuRecieved;
	}

	public void ChangeAvatar()
	{
		avatarMenu.AvatarChanged(avatarNumber);
	}
}
