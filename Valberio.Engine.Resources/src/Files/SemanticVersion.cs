/*
 * Turns version text into a System.Version plus a pre-release label, and orders such values. The
 * string constructor and both public parse methods go through the private TryParse. It drops build
 * metadata after '+', splits off the label after the first '-', and accepts one to four
 * dot-separated digit groups (lenient) or exactly three (strict). CompareTo orders by the numbers
 * first and the label second, and the > and < operators wrap it with null handling.
 */
namespace Valberio.Engine.Resources.Files
{
    /// <summary>
    /// A version of the form Major.Minor.Patch[-PreRelease][+Metadata], ordered by its numbers and then
    /// by its pre-release label (a version without a label ranks above the same numbers with one).
    /// </summary>
    public class SemanticVersion : IComparable<SemanticVersion>
    {
        public SemanticVersion(int major, int minor, int patch)
        {
            Version = new System.Version(major, minor, patch);
        }

        public SemanticVersion(string version)
        {
            // Lenient rules apply here, so a blank or malformed text throws instead of returning
            // false.
            if (!TryParse(version, out var parsed, strict: false))
            {
                throw new FormatException($"'{version}' is not a version");
            }
            Version = parsed.Version;
            PreRelease = parsed.PreRelease;
        }

        private SemanticVersion(System.Version version, string preRelease)
        {
            Version = version;
            PreRelease = preRelease;
        }

        /// <summary>
        /// The numeric part; parts that the text leaves out are 0.
        /// </summary>
        public System.Version Version { get; }

        private string PreRelease { get; } = "";

        public static SemanticVersion Parse(string version) => new(version);

        /// <summary>
        /// Accepts one to four numeric parts, e.g. "2", "1.2", "1.2.3" or "1.2.3.4".
        /// </summary>
        public static bool TryParse(string version, out SemanticVersion semanticVersion) =>
            TryParse(version, out semanticVersion, strict: false);

        /// <summary>
        /// Accepts exactly three numeric parts, e.g. "1.2.3" or "1.2.3-beta".
        /// </summary>
        public static bool TryParseStrict(string version, out SemanticVersion semanticVersion) =>
            TryParse(version, out semanticVersion, strict: true);

        private static bool TryParse(string version, out SemanticVersion semanticVersion, bool strict)
        {
            semanticVersion = null;
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            var text = version.Trim();
            // Metadata is cut before the label is looked for, so a dash inside it starts no label:
            // "1.2.3+build-7" parses with no label.
            var metadata = text.IndexOf('+');
            if (metadata >= 0)
            {
                text = text[..metadata];
            }

            var preRelease = "";
            // Only the first dash splits, and later dashes stay in the label: "1.0.0-rc-1" has the
            // label "rc-1".
            var dash = text.IndexOf('-');
            if (dash >= 0)
            {
                preRelease = text[(dash + 1)..];
                text = text[..dash];
                // A trailing dash with nothing after it, as in "1.2.3-", is rejected.
                if (preRelease.Length == 0)
                {
                    return false;
                }
            }

            var parts = text.Split('.');
            if (strict ? parts.Length != 3 : parts.Length > 4)
            {
                return false;
            }

            var numbers = new int[4];
            for (int i = 0; i < parts.Length; i++)
            {
                // The digit check rejects signs and spaces that int.TryParse alone would accept,
                // and int.TryParse still fails on groups above int.MaxValue. An empty text splits
                // into one empty part and fails here.
                if (parts[i].Length == 0 || !parts[i].All(char.IsAsciiDigit) || !int.TryParse(parts[i], out numbers[i]))
                {
                    return false;
                }
            }

            var netVersion = parts.Length == 4
                ? new System.Version(numbers[0], numbers[1], numbers[2], numbers[3])
                : new System.Version(numbers[0], numbers[1], numbers[2]);
            semanticVersion = new SemanticVersion(netVersion, preRelease);
            return true;
        }

        public int CompareTo(SemanticVersion other)
        {
            if (other is null)
            {
                // Any instance ranks above null.
                return 1;
            }

            var result = Version.CompareTo(other.Version);
            if (result != 0)
            {
                return result;
            }

            if (PreRelease.Length == 0 || other.PreRelease.Length == 0)
            {
                return PreRelease.Length == other.PreRelease.Length ? 0 : PreRelease.Length == 0 ? 1 : -1;
            }
            // Labels compare by character codes, so "beta" < "rc", but "rc10" < "rc2" because
            // digits are not compared as numbers.
            return string.CompareOrdinal(PreRelease, other.PreRelease);
        }

        public static bool operator >(SemanticVersion left, SemanticVersion right) =>
            left is not null && left.CompareTo(right) > 0;

        /// <summary>
        /// Written as right.CompareTo(left) so that a null left with a non-null right gives true,
        /// while x &lt; null is false.
        /// </summary>
        public static bool operator <(SemanticVersion left, SemanticVersion right) =>
            right is not null && right.CompareTo(left) > 0;
    }
}
