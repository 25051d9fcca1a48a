/*
 * A Message subclass that only passes "UI" to the base constructor.
 */
using UnityEngine;

[System.Serializable]
public class MessagePlayerColorChange : Message
{
	
	public MessagePlayerColorChange() : base ("UI")
	{
	}
	
}
