/*
 * Registry cleanup helpers that find keys or values by exact path, by a regex on a key name, or by
 * a regex on a string value, then log them and optionally delete them. Each method logs "Remove
 * ..." for each hit and deletes only when executeCleanUp is true, so passing false gives a dry run
 * with the same log. Overloads taking a RegistryHive open the 64-bit view of that hive themselves
 * and dispose it, while overloads taking a RegistryKey work below the caller's key and leave it
 * open. Exceptions are caught and logged as errors inside each method, so a caller never sees a
 * failure.
 */
using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;
using NLog;
using SfTechGrp.Utils.Utils;

namespace CleanUpInstallation
{
    public static class RegistryUtils
    {
        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        internal static void RemoveKey(RegistryHive hive, string subKeyName, bool executeCleanUp)
        {
            // The 64-bit view is opened explicitly so that a 32-bit process still sees the 64-bit
            // keys rather than the redirected ones.
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            try
            {
                // The read-only open serves only as an existence check; the handle is closed at
                // once, and deletion goes through baseKey.
                var subKey = baseKey.OpenSubKey(subKeyName);
                if (subKey == null)
                {
                    return;
                }
                subKey.Close();
                Logger.Info($@"Remove key {baseKey}\{subKeyName}");
                if (!executeCleanUp)
                {
                    return;
                }
                // Deletes the key with all its subkeys and values; a denied or failed delete
                // throws, lands in the catch and is only logged.
                baseKey.DeleteSubKeyTree(subKeyName);
                Logger.Info($@"Removed key {baseKey}\{subKeyName}");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Deletes subKeyName as a whole when the string value valueName inside
        /// subKeyName\valueSubKey matches regex. For example, with subKeyName Software\A,
        /// valueSubKey Info and valueName Name, the data of Name in Software\A\Info is tested, and
        /// on a match Software\A is removed together with Info.
        /// </summary>
        internal static void RemoveKeyByValueMatchInSubKey(RegistryHive hive, string subKeyName, string valueSubKey, string valueName, Regex regex, bool executeCleanUp)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            try
            {
                var subKey = baseKey.OpenSubKey(subKeyName);
                if (subKey == null)
                {
                    return;
                }
                subKey.Close();
                var valueKey = baseKey.OpenSubKey(subKeyName + "\\" + valueSubKey, false);
                if (valueKey == null)
                {
                    return;
                }
                // The as cast turns non-string data, such as a DWORD, into null, so such values
                // never match.
                var value = valueKey.GetValue(valueName) as string;
                valueKey.Close();
                if (value == null)
                {
                    return;
                }
                // IsMatch succeeds on a match anywhere in the value unless the pattern is
                // anchored.
                if (!regex.IsMatch(value))
                {
                    return;
                }

                Logger.Info($@"Remove key {baseKey}\{subKeyName}");
                if (!executeCleanUp)
                {
                    return;
                }

                baseKey.DeleteSubKeyTree(subKeyName);
                Logger.Info($@"Removed key {baseKey}\{subKeyName}");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Checks only the direct children of the hive root against regex. Any exception ends the
        /// loop and is logged as an error, so keys after the failing one are not processed.
        /// </summary>
        internal static void RemoveSubKeysByNameMatch(RegistryHive hive, Regex regex, bool executeCleanUp)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            try
            {
                // The names are read into an array first, so deleting keys inside the loop does
                // not disturb the iteration.
                var subKeyNames = baseKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    if (regex.IsMatch(subKeyName))
                    {
                        Logger.Info($@"Remove key {baseKey}\{subKeyName}");
                        if (executeCleanUp)
                        {
                            baseKey.DeleteSubKeyTree(subKeyName);
                            Logger.Info($@"Removed key {baseKey}\{subKeyName}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Tests the string value valueName of each direct child of parentSubKeyName and deletes
        /// the matching children with their subtrees; an empty parentSubKeyName scans the hive root
        /// itself.
        /// </summary>
        internal static void RemoveSubKeysByValueMatch(RegistryHive hive, string parentSubKeyName, string valueName, Regex regex, bool executeCleanUp)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            // The parent is opened writable because DeleteSubKeyTree is called on it; the children
            // are opened read-only, only to read the value.
            using var parentKey = string.IsNullOrEmpty(parentSubKeyName) ? baseKey : baseKey.OpenSubKey(parentSubKeyName, true);
            if (parentKey == null)
            {
                return;
            }

            try
            {
                var subKeyNames = parentKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    var subKey = parentKey.OpenSubKey(subKeyName, false);
                    if (subKey == null)
                    {
                        // A child that cannot be opened returns from the method, so the children
                        // after it are not checked.
                        return;
                    }
                    var value = subKey.GetValue(valueName) as string;
                    subKey.Close();
                    if (value == null || !regex.IsMatch(value))
                    {
                        continue;
                    }
                    // The log names the path relative to the hive and leaves out the hive itself.
                    Logger.Info(@"Remove key " + parentSubKeyName + "\\" + subKeyName);
                    if (!executeCleanUp)
                    {
                        continue;
                    }

                    parentKey.DeleteSubKeyTree(subKeyName);
                    Logger.Info(@"Removed key " + parentSubKeyName + "\\" + subKeyName);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Runs the same scan as the hive overload, but below a key the caller opened. With an
        /// empty parentSubKeyName the caller's key is scanned directly and must have been opened
        /// writable for deletes to succeed.
        /// </summary>
        internal static void RemoveSubKeysByValueMatch(RegistryKey parentKey, string parentSubKeyName, string valueName, Regex regex, bool executeCleanUp)
        {
            var key = string.IsNullOrEmpty(parentSubKeyName) ? parentKey : parentKey.OpenSubKey(parentSubKeyName, true);
            if (key == null)
            {
                return;
            }
            // Disposes only a key this method opened itself; when key is the caller's parentKey,
            // openedKey is null and the caller's key stays open.
            using var openedKey = key != parentKey ? key : null;

            try
            {
                var subKeyNames = key.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    var subKey = key.OpenSubKey(subKeyName, false);
                    if (subKey == null)
                    {
                        // As in the hive overload, a child that cannot be opened ends the whole
                        // method instead of being skipped.
                        return;
                    }
                    var value = subKey.GetValue(valueName) as string;
                    subKey.Close();
                    if (value == null || !regex.IsMatch(value))
                    {
                        continue;
                    }
                    Logger.Info(@"Remove key " + parentSubKeyName + "\\" + subKeyName);
                    if (!executeCleanUp)
                    {
                        continue;
                    }

                    key.DeleteSubKeyTree(subKeyName);
                    Logger.Info(@"Removed key " + parentSubKeyName + "\\" + subKeyName);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// For each child of parentSubKeyName, reads valueName from child\valueSubKey and deletes
        /// the whole child on a match. For example, with parent Software\Vendor, valueSubKey Setup
        /// and valueName Owner, the Owner value in Software\Vendor\X\Setup is tested, and on a
        /// match Software\Vendor\X is removed.
        /// </summary>
        internal static void RemoveSubKeysByValueMatchInSubKey(RegistryHive hive, string parentSubKeyName, string valueSubKey, string valueName, Regex regex, bool executeCleanUp)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var parentKey = baseKey.OpenSubKey(parentSubKeyName, true);
            if (parentKey == null)
            {
                return;
            }
            try
            {
                var subKeyNames = parentKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    var subKey = parentKey.OpenSubKey(subKeyName + "\\" + valueSubKey, false);
                    if (subKey == null)
                    {
                        // Children without the nested valueSubKey are skipped; they do not end the
                        // scan.
                        continue;
                    }

                    var value = subKey.GetValue(valueName) as string;
                    subKey.Close();
                    if (value == null || !regex.IsMatch(value))
                    {
                        continue;
                    }
                    Logger.Info(@"Remove key " + parentSubKeyName + "\\" + subKeyName);
                    if (!executeCleanUp)
                    {
                        continue;
                    }

                    parentKey.DeleteSubKeyTree(subKeyName);
                    Logger.Info(@"Removed key " + parentSubKeyName + "\\" + subKeyName);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// This works like RemoveKey(hive, ...) but starts from an already opened parent.
        /// </summary>
        internal static void RemoveKey(RegistryKey parentKey, string subKeyName, bool executeCleanUp)
        {
            try
            {
                var subKey = parentKey.OpenSubKey(subKeyName);
                if (subKey == null)
                {
                    return;
                }
                subKey.Close();
                Logger.Info($@"Remove key {parentKey}\{subKeyName}");
                if (!executeCleanUp)
                {
                    return;
                }
                // Deletion runs on the caller's parentKey, which stays open afterwards and must
                // have been opened writable, or the call throws and is logged.
                parentKey.DeleteSubKeyTree(subKeyName);
                Logger.Info($@"Removed key {parentKey}\{subKeyName}");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Deletes one value from subKeyName below the caller's key; a missing key or a missing
        /// value ends the method quietly, with no log line.
        /// </summary>
        internal static void RemoveValue(RegistryKey parentKey, string subKeyName, string valueName, bool executeCleanUp)
        {
            try
            {
                // Opened writable because DeleteValue is called on this handle; the using disposes
                // it on every path.
                using var subKey = parentKey.OpenSubKey(subKeyName, true);
                if (subKey == null)
                {
                    return;
                }

                // GetValue yields null for a value that does not exist, which is how absence is
                // detected here.
                var value = subKey.GetValue(valueName);
                if (value == null)
                {
                    return;
                }

                // subKey prints as its full path, so the log shows the hive, the key and the value
                // name.
                Logger.Info($@"Remove value {subKey}\{valueName}");
                if (!executeCleanUp)
                {
                    return;
                }
                subKey.DeleteValue(valueName);
                Logger.Info($@"Removed value {subKey}\{valueName}");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Hive-based counterpart of the method above, working in the 64-bit view.
        /// </summary>
        internal static void RemoveValue(RegistryHive hive, string subKeyName, string valueName, bool executeCleanUp)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            try
            {
                using var subKey = baseKey.OpenSubKey(subKeyName, true);
                if (subKey == null)
                {
                    return;
                }
                var value = subKey.GetValue(valueName);
                if (value == null)
                {
                    return;
                }
                Logger.Info($@"Remove value {subKey}\{valueName}");
                if (!executeCleanUp)
                {
                    return;
                }
                subKey.DeleteValue(valueName);
                Logger.Info($@"Removed value {subKey}\{valueName}");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }
    }
}
