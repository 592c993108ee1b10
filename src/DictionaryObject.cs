using System.Collections.Generic;

/// <summary>
/// A dictionary of untyped values.
/// </summary>
public class DictionaryObject<K> : Dictionary<K, object>
{
}
