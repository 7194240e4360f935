using System.Collections.ObjectModel;

namespace ATV71SketchviewCommon
{
    public static class Utilities
    {
        /// <summary>
        /// Example: "50.0 Hz" gives "50.0". A text without a unit comes back as it is.
        /// </summary>
        public static string GetValueWithoutUnit(string value)
        {
            int unitSeparator = value.IndexOf(' ');

            return unitSeparator < 0 ? value : value.Substring(0, unitSeparator);
        }

        /// <summary>
        /// Same items in the same order. Two nulls are equal; one null is not.
        /// </summary>
        public static bool AreEnumItemsEqual(Collection<string> first, Collection<string> second)
        {
            if (null == first || null == second)
            {
                return null == first && null == second;
            }

            if (first.Count != second.Count)
            {
                return false;
            }

            for (int index = 0; index < first.Count; index++)
            {
                if (!string.Equals(first[index], second[index]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
