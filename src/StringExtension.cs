/*
 * Parses a string with double.TryParse and returns the value, or throws an ArgumentException that
 * names the input when it cannot be parsed.
 */
using UnityEngine;

public static class StringExtension
{
    ///<summary>文字列をdoubleに変換できるなら変換する</summary>
    ///<param name="str">対象のstring型の変数</param>
    ///<returns>double型に変換した値</returns>
    public static double ToDouble(this string str)
    {
        if (double.TryParse(str, out var num))
            return num;
        else
            throw new System.ArgumentException($"<{str}>をdouble型に変換できません");
    }
}
