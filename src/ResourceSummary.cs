/*
 * Counts how often each file path occurs, as nested dictionaries keyed by folder name with an
 * integer count under each file name. Builder builds that tree from paths split on either slash.
 * LoadSummary replaces the shared FileStructure with a tree parsed from JSON text, and GetMaxCount
 * walks it. Until that parse delivers a dictionary, every lookup returns -1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class ResourceSummary
{

	/// <summary>
	/// Set only by the LoadSummary callback, so it is null before then.
	/// </summary>
	static IDictionary FileStructure;

	public static int GetMaxCount(string filePath)
	{
		string[] paths = filePath.Split('/', '\\');
		System.Collections.IDictionary level = FileStructure;
		// A missing folder name ends the lookup with -1.
		for (int i = 0; i < paths.Length - 1; i++)
		{
			if (level == null)
			{
				return -1;
			}
			if (level.Contains(paths[i]))
			{
				level = level[paths[i]] as System.Collections.IDictionary;
			}
			else
			{
				return -1;
			}
		}
		if (level == null)
		{
			return -1;
		}
		if (level.Contains(paths[paths.Length - 1]))
		{
			int ret = 0;
			// Reading the value through its text accepts whatever numeric type the parser
			// produced; text that fails to parse gives 0, not -1.
			int.TryParse(level[paths[paths.Length - 1]].ToString(), out ret);
			return ret;
		}
		else
		{
			return -1;
		}
	}

	public static IEnumerator LoadSummary(string Data)
	{
		var wait = MiniJSON.Json.AsyncParser.BeginParse(Data, (o) =>
			{
				FileStructure = o as IDictionary;
			}
		, 2f);
		while (wait.MoveNext())
		{
			// Each step of the parser's enumerator is passed on, so the caller can run the load as
			// a coroutine.
			yield return wait.Current;
		}
	}

	public class Builder
	{
		System.Collections.IDictionary Build = new System.Collections.Hashtable();

		public Builder()
		{
		}

		public void Add(string filePath)
		{
			string[] paths = filePath.Split('/', '\\');
			System.Collections.IDictionary level = Build;
			// Adding "a/b.png" twice builds a table "a" holding "b.png" with a count of 2.
			for (int i = 0; i < paths.Length - 1; i++)
			{
				if (level.Contains(paths[i]))
				{
					if (level[paths[i]] is System.Collections.IDictionary)
					{
						level = level[paths[i]] as System.Collections.IDictionary;
					}
					else
					{
						Debug.LogError("Found Duplicate that IS NOT A DIRECTORY");
					}
				}
				else
				{
					level.Add(paths[i], new System.Collections.Hashtable());
					level = level[paths[i]] as System.Collections.IDictionary;
				}
			}

			//add file code
			if (level.Contains(paths[paths.Length - 1]))
			{
				if (level[paths[paths.Length - 1]] is System.Collections.IDictionary)
				{
					Debug.LogError("Found Duplicate that IS NOT A FILE");
				}
				else
				{
					level[paths[paths.Length - 1]] = (int)level[paths[paths.Length - 1]] + 1;
				}
			}
			else
			{
				level.Add(paths[paths.Length - 1], 1);
			}
		}

		public System.Collections.IDictionary Get()
		{
			return Build;
		}
	}
}
