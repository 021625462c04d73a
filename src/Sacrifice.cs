/*
 * Serializable sacrifice requirement with field and hand references, card-type flags and a tag
 * string.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class Sacrifice
{
    public int fieldNumber; //生け贄召喚の時に使うフィールドの参照
    public int handNumber; //生け贄として使う手札の参照
    public bool isSamonType;
    public bool isMagicType;
    public bool isArtifactType;
    public bool isTokenType;
    public string tags;
}
