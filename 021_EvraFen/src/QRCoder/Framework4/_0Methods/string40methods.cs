/*
 * Static string helpers: a null-or-whitespace test, a reversal that copies characters from the end
 * of the input forward, and a test that every character is a digit.
 */
using System;
using System.Linq;

namespace QRCoder.Framework4._0Methods
{
    internal static class String40Methods
    {
        /// <summary>
        /// Replaces the NET4.0 String.IsNullOrWhiteSpace() method.
        /// </summary>
        public static bool IsNullOrWhiteSpace(string value)
        {
            // Null counts as blank, and an empty string skips the loop, so it also returns true.
            if (value == null) return true;
            for (int i = 0; i < value.Length; i++) {
                if (!char.IsWhiteSpace(value[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the NET4.0 Linq String.Reverse() method.
        /// </summary>
        public static string ReverseString(string str)
        {
            char[] array = str.ToCharArray();
            char[] result = new char[array.Length];
            int num1 = 0;
            // num2 walks back from the last index while num1 walks forward, so "abc" becomes
            // "cba".
            int num2 = str.Length - 1;
            while (num1 < str.Length)
            {
                result[num1] = array[num2];
                ++num1;
                --num2;
            }
            return new string(result);
        }

        public static bool IsAllDigit(string str)
        {
            // An empty string has no character to fail the check, so it returns true; char.IsDigit
            // also accepts non-ASCII Unicode decimal digits.
            foreach (var c in str)
                if (!char.IsDigit(c)) return false;

            return true;
        }
    }
}
