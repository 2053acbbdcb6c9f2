/*
 * Routes named messages to registered game objects. Observers are listed per message name, and
 * posting calls the method of that same name on each live observer through SendMessage, passing
 * the Message. A list is created on first registration and dropped once removal empties it.
 */
using System.Collections;
using UnityEngine;

public class MessageDispatcher
{

	private static MessageDispatcher instance;

	private readonly Hashtable messages = new Hashtable();

	public MessageDispatcher()
	{
		// A second construction leaves the first object as the shared instance; Instance never
		// returns the later one.
		if (instance != null)
		{
			return;
		}
		instance = this;
	}

	public static MessageDispatcher Instance
	{
		get
		{
			if (instance == null)
			{
				new MessageDispatcher();
			}
			return instance;
		}
	}

	public void AddObserver(GameObject observer, string name)
	{
		AddObserver(observer, name, null);
	}
	
	public void AddObserver(GameObject observer, string name, GameObject sender)
	{
		if (string.IsNullOrEmpty(name))
		{
			Debug.Log("Null name specified for notification in AddObserver.");
			return;
		}

		if (!messages.Contains(name))
		{
			messages[name] = new ArrayList();
		}

		var notifyList = (ArrayList)messages[name];
		if (!notifyList.Contains(observer))
		{
			notifyList.Add(observer);
		}
	}

	public void RemoveObserver(GameObject observer, string name)
	{
		// The Hashtable indexer yields null for an unknown name, so removing from a name never
		// registered does nothing.
		var notifyList = (ArrayList)messages[name];
		if (notifyList != null)
		{
			if (notifyList.Contains(observer))
			{
				notifyList.Remove(observer);
			}

			// Dropping the emptied list makes PostMessage log a missing list for that name.
			if (notifyList.Count == 0)
			{
				messages.Remove(name);
			}

			Debug.Log("RemoveObserver");
		}
	}

	public void PostMessage(GameObject aSender, string aName)
	{
		PostMessage(aSender, aName, null);
	}

	public void PostMessage(GameObject aSender, string aName, Object aData)
	{
		PostMessage(new Message(aSender, aName, aData));
	}

	public void PostMessage(Message aMessage)
	{
		if (string.IsNullOrEmpty(aMessage.name))
		{
			Debug.Log("Null name sent to PostMessage.");
			return;
		}

		var notifyList = (ArrayList)messages[aMessage.name];
		if (notifyList == null)
		{
			Debug.Log("Notify list not found in PostMessage.");
			return;
		}

		var observersToRemove = new ArrayList();

		// A copy, so an observer's handler may add or remove observers while the message goes round.
		foreach (GameObject observer in notifyList.ToArray())
		{
			// Unity's bool test is false for destroyed objects, so observers destroyed without
			// RemoveObserver are pruned after the pass.
			if (!observer)
			{
				observersToRemove.Add(observer);
			}
			else
			{
				observer.SendMessage(aMessage.name, aMessage, SendMessageOptions.DontRequireReceiver);
			}
		}

		foreach (GameObject observer in observersToRemove)
		{
			notifyList.Remove(observer);
		}
	}
}
