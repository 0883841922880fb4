/*
 * Assigns each fabric ID a sort key string. Nine known IDs have fixed keys. Any other ID gets a
 * new counter-based key on its first request and keeps it afterwards, because the key is stored in
 * the shared lookup under one lock.
 */
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Services;

internal class FabricSorter : IFabricSorter
{
	Dictionary<string, string> _lookup;
	Mutex _mutex = new Mutex();
	int _highCounter = 1000;

	KeyValuePair<string, string> KVP(string k, string v) => new KeyValuePair<string, string>(k, v);

	internal FabricSorter()
	{
		_lookup = new Dictionary<string, string>(
			new[]
			{
				KVP("WovenLight",       "0330.0001"),
				KVP("WovenMedium",      "0330.0002"),
				KVP("WovenHeavy",       "0330.0003"),
				KVP("WovenExtraHeavy",  "0330.0004"),
				KVP("StretchLight",     "0330.0005"),
				KVP("StretchMedium",    "0330.0006"),
				KVP("StretchHeavy",     "0330.0007"),
				KVP("Leather",          "0330.0008"),
				KVP("Vinyl",            "0330.0009"),
			});
	}

	string IFabricSorter.SortKey(string fabricID)
	{
		lock (_mutex)
		{
			if (_lookup.TryGetValue(fabricID, out var s))
				return s;

			// The counter starts at 1000, so the first unknown ID gets 0330.1001 and the next gets
			// 0330.1002.
			_highCounter++;

			string newKey = $"0330.{_highCounter}";
			_lookup[fabricID] = newKey;
			return newKey;
		}
	}
}
