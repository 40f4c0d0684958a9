/*
 * Generic helpers for enum flags, arrays and lists, plus reflection helpers that set one named
 * field of EntityStat on every entity of an array. Add and AddDistinct on arrays return an array
 * rather than growing one in place, so callers must keep the result. The EntityStat helpers look
 * the field up once by name and then apply it entity by entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ExtensionMethods
{
    public static void AddFlag<T>(ref this T value, T flag) where T : struct, Enum
    {
        // Both values go through 64-bit integers, so enums of any integer width combine by bitwise
        // OR; e.g. flags 1 and 4 give 5.
        value = (T)Enum.ToObject(typeof(T), Convert.ToInt64(value) | Convert.ToInt64(flag));
    }

    public static T[] Add<T>(this T[] array, T item)
    {
        T[] newArray = new T[array.Length + 1];
        array.CopyTo(newArray, 0);
        newArray[array.Length] = item;
        return newArray;
    }

    public static T GetRandomValue<T>(this IList<T> list)
    {
        // The int overload of Random.Range excludes its maximum, so the index runs from 0 to Count
        // - 1.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        // Fisher–Yates shuffle: each slot, starting from the end, is swapped with a random slot at
        // or before it (i + 1 because the bound is exclusive), giving every order equal odds.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    public static void AddDistinct<T>(this List<T> list, T item)
    {
        if (!list.Contains(item))
            list.Add(item);
    }

    public static T[] AddDistinct<T>(this T[] array, T item)
    {
        // Returns the same array instance, not a copy, when the item is already present.
        return array.Contains(item) ? array : array.Add(item);
    }

    public static void AddRangeDistinct<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
            list.AddDistinct(item);
    }

    /// <summary>
    /// Drops null and destroyed objects.
    /// </summary>
    public static T[] ClearEmptyValues<T>(this T[] array) where T : UnityEngine.Object
    {
        // Unity's overloaded == makes destroyed objects compare equal to null, which is why this
        // one test drops both.
        return array.Where(x => x != null).ToArray();
    }

    public static void Replace<T>(this T[] array, T oldValue, T newValue)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (Equals(array[i], oldValue))
                array[i] = newValue;
        }
    }

    /// <summary>
    /// Writes the value into the named field of each entity's stat.
    /// </summary>
    public static void EditProperties<T>(this Entity[] entities, T value, string statField)
    {
        var field = typeof(EntityStat).GetField(statField);
        foreach (var entity in entities)
            field.SetValue(entity.stat, value);
    }

    /// <summary>
    /// Replaces the named stat list by the override list, or adds and removes the change's items.
    /// </summary>
    public static void UpdateList<T>(this Entity[] entities, ListChange<T> change, string statField)
    {
        var field = typeof(EntityStat).GetField(statField);
        foreach (var entity in entities)
        {
            if (change.isOverride)
            {
                // Each entity gets a fresh copy, so entities never share the override list or each
                // other's lists.
                field.SetValue(entity.stat, new List<T>(change.overrideList));
                continue;
            }
            // Edits a copy and stores it back, so the previous list object stays unchanged for any
            // code still holding it.
            var list = new List<T>((List<T>)field.GetValue(entity.stat));
            list.AddRangeDistinct(change.additiveList);
            // Removal runs after addition, so an item in both the additive and substractive lists
            // ends up absent.
            list.RemoveAll(x => change.substractiveList.Contains(x));
            field.SetValue(entity.stat, list);
        }
    }

    public static void AddToListDistinct(this Entity[] entities, List<Entity> list, string statField)
    {
        var field = typeof(EntityStat).GetField(statField);
        foreach (var entity in entities)
            ((List<Entity>)field.GetValue(entity.stat)).AddRangeDistinct(list);
    }
}
