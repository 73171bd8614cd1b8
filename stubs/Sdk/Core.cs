// Stand-in for the hosts' connector SDK: the core, common and extension members that the
// connector calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Core
{
    /// <summary>
    /// One set of levels for both hosts: the upper-case names are the same values as the others.
    /// </summary>
    public enum LogLevel
    {
        Trace, Finer, Verbose, Debug, Info, Basic, System, Important, Warning, Error,
        DEBUG = Debug, WARNING = Warning, ERROR = Error
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string display_name)
        {
            Id = id;
            DisplayName = display_name;
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The logging that both hosts' contexts offer.
    /// </summary>
    public interface ILogContext
    {
        void LogDebugMessage(LogLevel log_level, string message);
        void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false);
    }

    public interface IField
    {
        string Value { get; }
    }

    public interface IFieldSet
    {
        IReadOnlyDictionary<string, IField> Fields { get; }
    }
}

namespace PriraTor.Connectors.Sdk.Common
{
    public static class StringConverter
    {
        /// <summary>
        /// Throws FormatException when the text is not a date.
        /// </summary>
        public static DateTime ConvertToDate(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    public static class FileSystemUtil
    {
        /// <summary>
        /// Version 0 is the path itself; version n inserts " (n)" before the extension.
        /// </summary>
        public static string GenerateVersionedFilePath(string path, int version)
        {
            if (version == 0) return path;
            return Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)} ({version}){Path.GetExtension(path)}");
        }
    }

    public static class NullExtensions
    {
        public static string NonNull(this string value)
        {
            return value ?? "";
        }

        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> values) where T : class
        {
            return (values ?? Enumerable.Empty<T>()).Where(x => x != null);
        }
    }
}

namespace PriraTor.Connectors.Sdk.Extensions
{
    public static class SettingExtensions
    {
        public static int ValueAsInt32(this Client.ISetting setting, int default_value)
        {
            return int.TryParse(setting?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : default_value;
        }
    }
}
