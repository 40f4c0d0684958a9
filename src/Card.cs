/*
 * Card data asset holding its sprites, display name, default draw count, and an optional
 * name-change callback.
 */
using System;
using UnityEngine;

public class Card : ScriptableObject
{
    public Sprite backgroundCardSprite;
    public Sprite iconCardSprite;
    public string cardName;
    public int numberOfPossibleDraw = 2;

    public Action nameUpdate;

    public virtual void UpdateTarget()
    {
        
    }
}
