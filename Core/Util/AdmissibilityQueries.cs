using System;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Finds names that a caller's rule admits, e.g. names not yet used among siblings
    /// </summary>
    public static class AdmissibilityQueries
    {
        /// <summary>
        /// Checks whether a name is admissible and, if not, finds an admissible one by appending " (1)", " (2)", ... to it
        /// </summary>
        /// <param name="name">The wanted name</param>
        /// <param name="isAdmissible">Returns True when a name may be used</param>
        /// <returns>Whether <paramref name="name"/> itself is admissible, and the name to use (<paramref name="name"/> when admissible)</returns>
        public static (bool, string) PropertyNameIsAdmissible(string name, Func<string, bool> isAdmissible)
        {
            if (isAdmissible(name))
                return (true, name);

            string candidate;
            int i = 1;
            do
            {
                candidate = string.Format("{0} ({1})", name, i);
                i++;
            }
            while (!isAdmissible(candidate));

            return (false, candidate);
        }

        /// <summary>
        /// Finds a name for a copy: the name formatted with <see cref="Lang.GEO_COPY_NAME_FORMAT"/>, numbered when that is taken too
        /// </summary>
        /// <param name="name">The name of the original</param>
        /// <param name="isTaken">Returns True when a name is already in use</param>
        /// <returns>The first copy name that is not taken</returns>
        public static string FindCopyName(this string name, Func<string, bool> isTaken)
        {
            return PropertyNameIsAdmissible(string.Format(Lang.GEO_COPY_NAME_FORMAT, name), x => !isTaken(x)).Item2;
        }
    }
}
