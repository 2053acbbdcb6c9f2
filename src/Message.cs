/*
 * Carries a named notification from a sender object with an optional Unity object as payload; only
 * the name can change after construction.
 */
using UnityEngine;

public class Message
{
	private readonly GameObject sender;
	public string name;
	private readonly Object data;

	public Message(GameObject aSender, string aName)
	{
		sender = aSender;
		name = aName;
		data = null;
	}

	public Message(GameObject aSender, string aName, Object aData)
	{
		sender = aSender;
		name = aName;
		data = aData;
	}
	
	public Object Data
	{
		get
		{
			return data;
		}
	}
	public GameObject Sender
	{
		get
		{
			return sender;
		}
	}

}
