/*
 * Finds library files embedded in this assembly by turning an AML version and a CAEX version into
 * a manifest resource name, and reads a catalogue file from disk into a PublicLibraryCatalog.
 * IsValidCAEXVersion and IsValidVALBERIOVersion each check a version string and turn it into a
 * folder name. FullResourceName joins those folder names into a resource name, and
 * GetQuaviFenLibrary opens that resource as a stream. The per-library methods only pass a fixed
 * library name to GetQuaviFenLibrary.
 */
using System.Reflection;
using System.Text.Json;
using Valberio.Engine.Resources.Catalogue;

namespace Valberio.Engine.Resources.VALBERIOStandard;

public static class VALBERIOLibraries
{
    /// <summary>
    /// Returns the embedded VALBERIOBase Attribute Type Lib as a stream
    /// </summary>
    /// <returns></returns>
    [Obsolete("Use generic version GetQuaviFenLibrary")]
    public static Stream? QuaviFenBaseAttributeTypeLib(string AMLversion, string CAEXVersion)
    {
        return GetQuaviFenLibrary("QuaviFenBaseAttributeTypeLib", AMLversion, CAEXVersion);
    }
    [Obsolete("Use generic version GetQuaviFenLibrary")]
    public static Stream? QuaviFenBaseRoleClassLib(string AMLversion, string CAEXVersion)
    {
        return GetQuaviFenLibrary("QuaviFenBaseRoleClassLib", AMLversion, CAEXVersion);
    }
    [Obsolete("Use generic version GetQuaviFenLibrary")]
    public static Stream? QuaviFenBPRInterfaceClassLib(string AMLversion, string CAEXVersion)
    {
        return GetQuaviFenLibrary("QuaviFenBPRInterfaceClassLib", AMLversion, CAEXVersion);
    }
    [Obsolete("Use generic version GetQuaviFenLibrary")]
    public static Stream? QuaviFenBPRRoleClassLib(string AMLversion, string CAEXVersion)
    {
        return GetQuaviFenLibrary("QuaviFenBPRRoleClassLib", AMLversion, CAEXVersion);
    }
    [Obsolete("Use generic version GetQuaviFenLibrary")]
    public static Stream? QuaviFenInterfaceClassLib(string AMLversion, string CAEXVersion)
    {
        return GetQuaviFenLibrary("QuaviFenInterfaceClassLib", AMLversion, CAEXVersion);
    }
    /// <summary>
    /// Returns the embedded Base Library as a stream, or null if the versions are not supported
    /// </summary>
    /// <returns></returns>
    public static Stream? GetQuaviFenLibrary(string libraryName, string AMLversion, string CAEXVersion)
    {
        var assembly = typeof(VALBERIOLibraries).Assembly;

        // The ".valberio" extension is added here, so libraryName is the bare name, e.g.
        // "QuaviFenBaseRoleClassLib".
        string? resourceName = FullResourceName(AMLversion, CAEXVersion, $"{libraryName}.valberio");

        if (resourceName == null)
        {
            return null;
        }

        // GetManifestResourceStream returns null when no resource has this name, so a valid
        // version pair whose library is not embedded also gives null.
        return assembly.GetManifestResourceStream(resourceName);
    }

    internal static PublicLibraryCatalog? ReadQuaviFenLibraryInformation(string catalogFile)
    {
        if (string.IsNullOrEmpty(catalogFile))
        {
            throw new ArgumentNullException(nameof(catalogFile));
        }

        // The stream is disposed only after deserialization finishes; System.Text.Json then calls
        // the catalogue's IJsonOnDeserialized hook, which links versions to their libraries and
        // fills in missing keys and editions.
        using var stream = File.OpenRead(catalogFile);

        if(stream != null)
            return JsonSerializer.Deserialize<PublicLibraryCatalog>(stream);
        return null;
    }

    private static string? FullResourceName(string AMLversion, string CAEXVersion, string resource)
    {
        // Both versions must be valid before any name is built; the out values are the normalized
        // folder names, e.g. "3.0" gives "CAEX3_0" and "2.10" gives "VALBERIO2_10".
        if (!IsValidCAEXVersion(CAEXVersion, out var caexFolder) ||
            !IsValidVALBERIOVersion(AMLversion, out var valberioFolder))
        {
            return null;
        }

        var assembly = typeof(VALBERIOLibraries).Assembly;

        // "2.1" and "2.10" share the VALBERIO2_10 folder, because replacing dots gives VALBERIO2_1 for the
        // former.
        if (valberioFolder == "VALBERIO2_1")
            valberioFolder = "VALBERIO2_10";

        // This follows the manifest name pattern for embedded files, e.g.
        // "<assembly>.Resources.CAEX3_0.VALBERIO2_10.<name>.valberio".
        return $"{assembly.GetName().Name}.Resources.{caexFolder}.{valberioFolder}.{resource}";
    }

    private static bool IsValidVALBERIOVersion(string valberioVersion, out string valberioFolder)
    {
        valberioFolder = valberioVersion;

        // Both "2.0" and "VALBERIO2.0" are accepted: the prefix is added only when it is missing,
        // then dots become underscores.
        if (!valberioFolder.StartsWith("VALBERIO"))
            valberioFolder = $"VALBERIO{valberioFolder}";

        valberioFolder = valberioFolder.Replace('.', '_');

        // "VALBERIO2_1" is accepted here and mapped to the 2.10 folder later in FullResourceName.
        return valberioFolder is "VALBERIO2_0" or "VALBERIO2_10" or "VALBERIO2_1";
    }

    private static bool IsValidCAEXVersion(string schemaVersion, out string caexFolder)
    {
        caexFolder = schemaVersion;

        // An empty or null CAEX version is rejected before StartsWith is called on it.
        if (string.IsNullOrEmpty(schemaVersion))
            return false;

        if (!caexFolder.StartsWith("CAEX"))
            caexFolder = $"CAEX{caexFolder}";

        caexFolder = caexFolder.Replace('.', '_');

        // Only CAEX 2.15 and 3.0 are supported, e.g. "CAEX2.15" becomes "CAEX2_15".
        return caexFolder is "CAEX2_15" or "CAEX3_0";
    }
}
