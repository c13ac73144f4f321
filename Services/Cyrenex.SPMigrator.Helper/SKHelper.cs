using System;
using System.IO;
using System.Text.RegularExpressions;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Helper
{
    /// <summary>URL, text, stream and error helpers used across the migration.</summary>
    public static partial class SKHelper
    {
        /// <summary>
        /// The message to report for an exception: the innermost message of an aggregate or
        /// wrapped exception, which is the one that says what went wrong.
        /// </summary>
        public static string GetExceptionMessage(this Exception ex)
        {
            if (ex == null)
                return string.Empty;
            if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                return GetExceptionMessage(aggregate.InnerExceptions[0]);
            Exception inner = ex;
            while (inner.InnerException != null)
                inner = inner.InnerException;
            return inner.Message;
        }

        /// <summary>The Guid in text, or Guid.Empty when the text is no Guid.</summary>
        public static Guid ParseGuid(string value)
        {
            return Guid.TryParse(value?.Trim('{', '}', ' '), out var guid) ? guid : Guid.Empty;
        }

        /// <summary>The two parts joined by exactly one '/'; an empty part gives the other.</summary>
        public static string UrlCombine(string url, string relativeUrl)
        {
            if (string.IsNullOrEmpty(url))
                return relativeUrl ?? string.Empty;
            if (string.IsNullOrEmpty(relativeUrl))
                return url;
            return url.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }

        /// <summary>The [Description] text of an enum value, or its name when it has none.</summary>
        public static string GetEnumDescription(Enum value)
        {
            return Cyrenex.SPMigrator.SKModels.Helper.EnumHelper.GetEnumDescription(value);
        }

        /// <summary>
        /// The value of T whose description (or, failing that, name, ignoring case) is the text.
        /// Throws ArgumentException when none matches, so callers can tell a bad text apart.
        /// </summary>
        public static T GetEnumFromDescription<T>(this string description) where T : struct
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(GetEnumDescription((Enum)(object)value), description, StringComparison.Ordinal))
                    return value;
            }
            if (Enum.TryParse(description, true, out T parsed) && Enum.IsDefined(typeof(T), parsed))
                return parsed;
            throw new ArgumentException($"'{description}' names no {typeof(T).Name}.");
        }

        /// <summary>
        /// The value of T the text names (by name, ignoring case, or by number); the default value
        /// of T when it names none.
        /// </summary>
        public static T GetDefaultValueOfType<T>(string value) where T : struct
        {
            return Enum.TryParse(value, true, out T parsed) ? parsed : default(T);
        }

        /// <summary>
        /// The URL of the folder holding url: its last segment dropped ("/a/b/c.txt" gives "/a/b",
        /// "/a" gives "/"). A URL with no '/' has no parent and gives "".
        /// </summary>
        public static string GetParentFolderUrl(this string url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;
            var trimmed = url.Length > 1 ? url.TrimEnd('/') : url;
            var index = trimmed.LastIndexOf('/');
            if (index < 0)
                return string.Empty;
            return index == 0 ? "/" : trimmed.Substring(0, index);
        }

        /// <summary>
        /// The server-relative, unescaped path of an absolute URL ("http://h/sites/a%20b/Docs" gives
        /// "/sites/a b/Docs"); the root gives "/". Text that is no absolute URL is returned unescaped.
        /// </summary>
        public static string GetAbsoultePathFromUrl(string url, DecodeType decodeType = DecodeType.SpRelativeUrl)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            string path = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? uri.AbsolutePath : url;
            path = Uri.UnescapeDataString(path);
            if (path.Length > 1)
                path = path.TrimEnd('/');
            return path;
        }

        /// <summary>Scheme and authority of an absolute URL ("http://h:81"), or the text itself.</summary>
        public static string GetDomianUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : url;
        }

        /// <summary>
        /// Replaces oldValue in input, matching case only when caseSensitive, every occurrence or
        /// only the first one.
        /// </summary>
        public static string Replace(string input, string oldValue, string newValue, bool caseSensitive, bool firstOnly)
        {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(oldValue))
                return input;
            var regex = new Regex(Regex.Escape(oldValue), caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            return regex.Replace(input, (newValue ?? string.Empty).Replace("$", "$$"), firstOnly ? 1 : -1);
        }

        /// <summary>
        /// Copies the stream to a local file (a new temporary file when localPath is empty) for
        /// uploads that read from disk; a failure is returned as the output's message.
        /// </summary>
        public static FileCopyOutput CopyStreamToLocalPath(Stream stream, string localPath)
        {
            var output = new FileCopyOutput();
            try
            {
                string path = string.IsNullOrEmpty(localPath) ? Path.GetTempFileName() : localPath;
                using (var file = File.Create(path))
                {
                    if (stream.CanSeek)
                        stream.Position = 0;
                    stream.CopyTo(file);
                }
                output.FullFilePath = path;
            }
            catch (Exception ex)
            {
                output.ExceptionMessage = ex.GetExceptionMessage();
            }
            finally
            {
                stream?.Dispose();
            }
            return output;
        }

        /// <summary>Logs the exception of a report row, adds its message to the row and saves the row.</summary>
        public static void ExceptionLog(TransferredItem item, MigrationConfigPackage migrationConfig, SaveMode saveMode, ReportLogParams reportLogParams)
        {
            Exception ex = reportLogParams?.Ex;
            if (ex != null)
            {
                migrationConfig?.Logger?.LogException(ex, $"{item?.Title}: {item?.Details}");
                if (item != null)
                    item.Details = string.IsNullOrEmpty(item.Details) ? ex.GetExceptionMessage() : $"{item.Details} {ex.GetExceptionMessage()}";
            }
            migrationConfig?.NotifyItemTransferred(item, saveMode);
        }

        /// <summary>As above, with the row's status and its message (the exception's, when none is given).</summary>
        public static void ExceptionLog(TransferredItem item, MigrationConfigPackage migrationConfig, ItemMigrationStatus status, SaveMode saveMode, string message, Exception ex)
        {
            if (item != null)
            {
                item.Status = status;
                item.Details = string.IsNullOrEmpty(message) ? ex?.GetExceptionMessage() : message;
            }
            if (ex != null)
                migrationConfig?.Logger?.LogException(ex, $"{item?.Title}: {item?.Details}");
            migrationConfig?.NotifyItemTransferred(item, saveMode);
        }
    }
}
