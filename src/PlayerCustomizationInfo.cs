/*
 * Serializable set of appearance choices: a type index and a color for each feature, plus skin
 * color.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerCustomizationInfo
{
    public int hairType;
    public Color hairColor;

    public int beardType;
    public Color beardColor;

    public int glassesType;
    public Color glassesColor;

    public int eyeType;
    public Color eyeColor;

    public int shirtType;
    public Color shirtColor;
    
    public int pantsType; 
    public Color pantsColor;

    public Color skinColor;

    /// <summary>
    /// Summarizes only hair type, beard type and shirt color, not every field.
    /// </summary>
    public override string ToString()
    {
        return $"{{hair={hairType}, beard={beardType}, shirtColor={shirtColor}}}";
    }

    /// <summary>
    /// Field-by-field copy of int and Color values, so the result shares no state with its source.
    /// Any field added to the class must be added here too, or copies will drop it.
    /// </summary>
    public PlayerCustomizationInfo Copy()
    {
        return new PlayerCustomizationInfo()
        {
            hairType = this.hairType,
            hairColor = this.hairColor,

            beardType = this.beardType,
            beardColor = this.beardColor,

            glassesType = this.glassesType,
            glassesColor = this.glassesColor,

            eyeType = this.eyeType,
            eyeColor = this.eyeColor,

            shirtType = this.shirtType,
            shirtColor = this.shirtColor,


            pantsType = this.pantsType,
            pantsColor = this.pantsColor,

            skinColor = this.skinColor
        };
    }
}
