using System;
using System.Collections.Generic;

/// <summary>
/// The live level objects, listed by type. Subscribe puts an object on the list of T and returns its
/// node, which Unsubscribe takes off again; AutoSubscribe lists an object under every interface it
/// implements. Iterate visits a list as it stood when called, skipping objects that left it or were
/// destroyed meanwhile.
/// </summary>
public static class LevelController
{
	static Dictionary<Type, LinkedList<object>> lists = new Dictionary<Type, LinkedList<object>>();
	static Dictionary<object, List<LinkedListNode<object>>> autoNodes = new Dictionary<object, List<LinkedListNode<object>>>(ReferenceEqualityComparer.Instance);

	static LinkedList<object> ListOf(Type type)
	{
		LinkedList<object> list;
		if (!lists.TryGetValue(type, out list))
		{
			list = new LinkedList<object>();
			lists.Add(type, list);
		}
		return list;
	}

	public static LinkedListNode<object> Subscribe<T>(T item)
	{
		return ListOf(typeof(T)).AddLast(item);
	}

	public static void Unsubscribe<T>(LinkedListNode<object> node)
	{
		if (node != null && node.List != null)
			node.List.Remove(node);
	}

	public static void AutoSubscribe(object item)
	{
		if (autoNodes.ContainsKey(item))
			return;
		List<LinkedListNode<object>> nodes = new List<LinkedListNode<object>>();
		foreach (Type type in item.GetType().GetInterfaces())
			nodes.Add(ListOf(type).AddLast(item));
		autoNodes.Add(item, nodes);
	}

	public static void AutoUnsubsribe(object item)
	{
		List<LinkedListNode<object>> nodes;
		if (!autoNodes.TryGetValue(item, out nodes))
			return;
		foreach (LinkedListNode<object> node in nodes)
			Unsubscribe<object>(node);
		autoNodes.Remove(item);
	}

	public static void Iterate<T>(Action<T> each)
	{
		Iterate<T>(null, each);
	}

	/// <summary>
	/// As Iterate, leaving out ignore (which need not be a T).
	/// </summary>
	public static void Iterate<T>(object ignore, Action<T> each)
	{
		LinkedList<object> list;
		if (!lists.TryGetValue(typeof(T), out list) || list.Count == 0)
			return;
		LinkedListNode<object>[] nodes = new LinkedListNode<object>[list.Count];
		int i = 0;
		for (LinkedListNode<object> node = list.First; node != null; node = node.Next)
			nodes[i++] = node;
		foreach (LinkedListNode<object> node in nodes)
		{
			if (node.List == null || ReferenceEquals(node.Value, ignore))
				continue;
			UnityEngine.Object unityObject = node.Value as UnityEngine.Object;
			if (!ReferenceEquals(unityObject, null) && unityObject == null)
				continue;
			each((T)node.Value);
		}
	}
}
