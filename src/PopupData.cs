/*
 * Serializable popup texts: title, message and three button labels.
 */
using UnityEngine;

[System.Serializable]
public class PopupData
{
	public string identifier;
	public string title;
	public string message;

	public string yesMessage;
	public string noMessage;
	public string closeMessage;
}
