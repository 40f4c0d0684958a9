using System;
using System.Collections.Generic;

/// <summary>
/// Describes an edit to a list: items to add and items to remove, or a full replacement with
/// overrideList when isOverride is true.
/// </summary>
[Serializable]
public class ListChange<T>
{ 
    /// <summary>
    /// All elements ADDED to this list
    /// </summary>
    public List<T> additiveList;

    /// <summary>
    /// All elements REMOVED to this lsit
    /// </summary>
    public List<T> substractiveList;

    /// <summary>
    /// The list used in place of the current list when overriding
    /// </summary>
    public List<T> overrideList;

    /// <summary>
    /// If true, the current list will be erased by the new list
    /// </summary>
    public bool isOverride;

    /// <summary>
    /// All three lists start empty rather than null, so callers can iterate them without checks.
    /// </summary>
    public ListChange()
    {
        additiveList = new List<T>();
        substractiveList = new List<T>();
        overrideList = new List<T>();
    }
}

[Serializable]
public class ListChangeEntityGender : ListChange<eEntityGender>
{

}

[Serializable]
public class ListChangeEntityJob : ListChange<eEntityJob>
{

}

[Serializable]
public class ListChangeEntities : ListChange<Entity>
{

}
