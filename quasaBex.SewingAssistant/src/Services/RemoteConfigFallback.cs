/*
 * Loads every embedded resource under the RemoteConfigFallback folder into an in-memory dictionary
 * once, in the static constructor, and serves lookups from it. Keys are resource names with the
 * folder prefix stripped. Lookup returns an empty string for unknown keys, and GetResource does
 * the same for unreadable ones.
 */
using System.Reflection;

namespace quasaBex.SewingAssistant.Services;

public static class RemoteConfigFallback
{
	private static Dictionary<string, string> _lookup;

    static RemoteConfigFallback()
	{
		_lookup = new();
		string directoryPart = "quasaBex.SewingAssistant.Resources.RemoteConfigFallback.";
		Assembly assembly = typeof(RemoteConfigFallback).Assembly;
		if (assembly != null)
		{
			foreach (string name in assembly.GetManifestResourceNames())
			{
				if (name.StartsWith(directoryPart))
				{
					try
					{
						string key = name.Substring(directoryPart.Length);

						// Only names with exactly one dot lose their extension, so "a.b.json"
						// keeps the key "a.b.json".
						var nameParts = key.Split('.');

						// ex: "language_ar.json". Remove the .json
						if (nameParts != null && nameParts.Length == 2)
						{
							key = nameParts.First();
						}
						// A later resource with the same key overwrites an earlier one.
						_lookup[key] = GetResource(assembly, name);
                    }
					catch { }
				}
			}			
		}		
    }

	private static string GetResource(Assembly assembly, string name)
	{
		try
		{
			using (var resourceStream = assembly.GetManifestResourceStream(name))
			{
				using (var reader = new MemoryStream())
				{
					resourceStream.CopyTo(reader);
					return System.Text.Encoding.UTF8.GetString(reader.ToArray());
				}
			}
		}
		catch { }

		return string.Empty;
	}

	public static string Lookup(string key)
	{
		if (_lookup.TryGetValue(key, out string res))
		{
			return res;
		}
		return string.Empty;
	}
}
