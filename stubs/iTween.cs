// Stand-in for iTween, the Unity tweening add-on: written for this project from its callers, not
// iTween's code. Only ValueTo, with from, to, time or speed, easeInOutQuad and onupdate.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInOutQuad
	}

	private float from;
	private float to;
	private float time;
	private float elapsed;
	private string onupdate;

	/// <summary>
	/// Pairs each key with the value after it.
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	/// <summary>
	/// Each frame sends the eased value from "from" to "to" to the target's "onupdate" method; the
	/// last frame sends exactly "to". The run lasts "time", or |to - from| / "speed".
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = Convert.ToSingle(args["from"]);
		tween.to = Convert.ToSingle(args["to"]);
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : Math.Abs(tween.to - tween.from) / Convert.ToSingle(args["speed"]);
		tween.onupdate = (string)args["onupdate"];
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed >= time)
		{
			gameObject.SendMessage(onupdate, to);
			Destroy(this);
			return;
		}
		float t = elapsed / time;
		float eased = t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		gameObject.SendMessage(onupdate, from + (to - from) * eased);
	}
}
