using System;
using System.Collections.Generic;

/// <summary>
/// Keeps mapped entities by name
/// </summary>
internal sealed class NamedEntityRegistry
{
	/// <summary>
	/// Keys are compared ordinally and are case-sensitive, as the Dictionary default comparer does
	/// for strings.
	/// </summary>
	private Dictionary<string, MappedEntity> _mInnerDictionary = new Dictionary<string, MappedEntity>();

	/// <summary>
	/// creates an empty registry
	/// </summary>
	public NamedEntityRegistry()
	{}

	/// <summary>
	/// Sets the entity associated with the specified key.
	/// </summary>
	public void Register(string key, MappedEntity value)
	{
		// Registering an existing key replaces the earlier entity without error. A null key throws
		// ArgumentNullException.
		_mInnerDictionary[key] = value;
	}
	/// <summary>
	/// Gets the value associated with the specified key.
	/// </summary>
	/// <param name="key">The key whose value to get.</param>
	public MappedEntity Resolve(string key)
	{
		// A key that was never registered throws KeyNotFoundException, so call HasEntity first
		// when the key may be absent.
		return _mInnerDictionary[key];
	}

	/// <summary>
	/// Determines whether the dictionary contains a specific key.
	/// </summary>
	/// <param name="key">The key to locate in the Dictionary.</param>
	public bool HasEntity(string key)
	{
		return _mInnerDictionary.ContainsKey(key);
	}
}

/// <summary>
/// Holds schema entries and column indexes
/// </summary>
internal sealed class SchemaRegistry
{
	private Dictionary<string, int> columnIndexes = new Dictionary<string, int>();
	private Dictionary<string, Type> wrappedTypes = new Dictionary<string, Type>();
	private List<SchemaEntry> entries = new List<SchemaEntry>();

	public SchemaRegistry()
	{

	}

	public SchemaEntry CreateEntry()
	{
		// The new entry receives this registry but is not added to the entries list here.
		return new SchemaEntry(this);
	}

	public List<SchemaEntry> GetEntries()
	{
		// This returns the live list, so callers' changes are seen by the registry.
		return entries;
	}

	public Dictionary<string, int> GetColumnIndexes()
	{
		// This returns the live dictionary, not a copy.
		return columnIndexes;
	}
}
