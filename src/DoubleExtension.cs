/*
 * Formats a double to a fixed number of decimals, then strips trailing zeros after the point and a
 * trailing point: 2.0 with digit 3 gives "2.000", then "2"; 100 with digit 0 stays "100".
 */
using System.Text.RegularExpressions;
using UnityEngine;

public static class DoubleExtension
{
    /// <summary>doubleの数値を任意の小数点位置までの文字列に変換する拡張メソッド</summary>
    /// <param name="value">対象の値</param>
    /// <param name="digit">保存したい小数点以下の桁数</param>
    /// <returns>任意の小数点位置までの文字列</returns>
    public static string ToStringWithDigit(this double value, int digit) =>
      Regex.Replace(string.Format("{0:f" + digit.ToString() + "}", value), @"\.0+$|(\.\d*?[1-9])0+$", "$1");
}
