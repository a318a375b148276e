/*
 * Replaces each run of characters outside ASCII letters, digits and a few symbols with one space:
 * "a#$b" gives "a b".
 */
using System.Text.RegularExpressions;

namespace Jallavik.Cms.Find {
    public class Utility {
        public static string RemoveSpecialCharacterFromString(string input){
            var regexItem = new Regex("[^0-9a-zA-Z-+_*()\\\"]+");
            return regexItem.Replace(input, " ");
        }
    }
}
