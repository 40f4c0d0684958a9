/*
 * Gives concrete, non-generic subclasses of SerializableDictionaryBase so Unity can serialize
 * these dictionaries in the inspector. EntityArray wraps an array so that it can be used as a
 * dictionary value.
 */
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;

[System.Serializable]
public class EntityTypeDictionary
        : SerializableDictionaryBase<eEntityType, EntityArray> { }

[System.Serializable]
public class EntityArray
{
    public Entity[] entities;
}

[System.Serializable]
public class CardDeckDictionary
        : SerializableDictionaryBase<Card, float> { }

[System.Serializable]
public class EntityObjectiveDictionary
        : SerializableDictionaryBase<eEntityType, int> { }
