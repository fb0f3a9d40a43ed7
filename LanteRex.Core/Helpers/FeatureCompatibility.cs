/*
 * Decides whether a server build offers a client feature by comparing its version string with a
 * fixed minimum build for that feature. Each check creates a SupportedVersion for its threshold
 * and calls IsSupportedInVersion. That method returns true when the server version is equal or
 * later, and false when the string cannot be parsed. Some checks are extension methods on string
 * and others are plain static calls.
 */
using System;

namespace LanteRex.Core.Helpers
{
    public static class FeatureCompatibility
    {
        public static bool SupportsTifToPdfConversion(string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.1.0.139");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsCabiBondLanteRexGoCodeExtraction(string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.2.1.59");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        /// <summary>
        /// Declared with this, so callers can write version.SupportsMyIntrays(). The checks without
        /// this are called as FeatureCompatibility.SupportsX(version).
        /// </summary>
        public static bool SupportsMyIntrays(this string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.2.1.77");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsGroupIntrays(this string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.2.1.87");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsUserIntrays(this string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.2.1.172");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsMoveToIntray(this string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.2.1.197");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        /// <summary>
        /// Shares its threshold with SupportsMoveToIntray, so both switch on at the same build.
        /// </summary>
        public static bool SupportsKeyIndexes(string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.2.1.197");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsGoogleAnalytics(string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.3.1.112");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsTasks(string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.3.1.155");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsViewingTasksComments(string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.4.1.146");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }

        public static bool SupportsAddingFiles(this string serverVersionString)
        {
            SupportedVersion supportedVersion = new SupportedVersion("4.4.1.238");
            return supportedVersion.IsSupportedInVersion(serverVersionString);
        }
    }

    public class SupportedVersion
    {
        private readonly Version _supportedVersion;
        private Version _currentVersion;

        public SupportedVersion(string versionString)
        {
            // Throws if the threshold is malformed; every threshold here is a four-part literal.
            _supportedVersion = new Version(versionString);
        }

        public bool IsSupportedInVersion(string versionString)
        {
            try
            {
                // The Version constructor throws on null, empty, single-part, non-numeric or
                // negative input, and the catch turns each of these into false.
                _currentVersion = new Version(versionString);
                return _currentVersion.CompareTo(_supportedVersion) >= 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
