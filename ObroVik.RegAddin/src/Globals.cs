using System.Globalization;

namespace ObroVik.RegAddin
{
    // Globals holds the string helpers shared by the registration tool, the wizard and the installer.
    // It is not static, so that the wizard's NativeMethods can derive from it and offer them too.
    public class Globals
    {
        static CultureInfo invariantCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Case-insensitive comparison using the invariant culture.
        /// </summary>
        public static bool CompareADXStrings(string str1, string str2)
        {
            if (string.Compare(str1, str2, true, invariantCulture) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns -1 when str is not found.
        /// </summary>
        public static int IndexOfADXString(string source, string str)
        {
            return invariantCulture.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
        }

        public static string ToUpperADXString(string str)
        {
            return str.ToUpper(invariantCulture);
        }
    }
}
