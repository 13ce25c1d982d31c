/*
 * Groups three Unity colors into one set that Unity can serialize.
 */
using UnityEngine;

[System.Serializable]
public class CustomColor
{
    public Color surfaceColor;
    public Color darkToneColor;
    public Color shadowColor;      
}
