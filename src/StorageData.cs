using System;

/// <summary>
/// Base of the data that Storage saves and loads.
/// </summary>
[Serializable]
public class StorageData
{
}
