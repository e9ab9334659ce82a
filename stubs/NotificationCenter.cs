// Stand-in for NotificationCenter and Notification, the Unity community messaging script: written
// for this project from its callers. Observers register for a name; posting that name sends a
// Notification to each of them with SendMessage.
using System.Collections.Generic;
using UnityEngine;

public class NotificationCenter
{
	private static NotificationCenter defaultCenter;
	private readonly Dictionary<string, List<Component>> observers = new Dictionary<string, List<Component>>();

	/// <summary>
	/// The one centre that every script shares.
	/// </summary>
	public static NotificationCenter DefaultCenter()
	{
		if (defaultCenter == null)
		{
			defaultCenter = new NotificationCenter();
		}
		return defaultCenter;
	}

	public void AddObserver(Component observer, string name)
	{
		if (!observers.ContainsKey(name))
		{
			observers.Add(name, new List<Component>());
		}
		observers[name].Add(observer);
	}

	public void PostNotification(Component sender, string name, object data)
	{
		List<Component> list;
		if (!observers.TryGetValue(name, out list))
		{
			return;
		}
		// Observers destroyed since they registered compare equal to null and are dropped.
		list.RemoveAll(observer => observer == null);
		Notification notification = new Notification(sender, name, data);
		foreach (Component observer in list.ToArray())
		{
			observer.SendMessage(name, notification);
		}
	}
}

public class Notification
{
	public Component sender;
	public string name;
	public object data;

	public Notification(Component sender, string name, object data)
	{
		this.sender = sender;
		this.name = name;
		this.data = data;
	}
}
