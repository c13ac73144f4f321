/*
 * Formats byte counts as rounded values with a size unit.
 */
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static class FileSizeConverter
    {
        /// <summary>
        /// The input is in bytes, and each step up in unit happens only when the value exceeds 100
        /// (500 before TB). For example, 204800 bytes gives 200 KB, which passes 100, so the result
        /// is "0.2 MB". 102400 bytes stays "100 KB".
        /// </summary>
        public static string SizeConverter(double totalSize)
        {
            totalSize /= 1024;
            string fileSize = "KB";
            if (totalSize > 100)
            {
                fileSize = "MB";
                totalSize /= 1024;
                if (totalSize > 100)
                {
                    fileSize = "GB";
                    totalSize /= 1024;

                    if (totalSize > 500)
                    {
                        fileSize = "TB";
                        totalSize /= 1024;
                    }
                }
            }
            return $"{Math.Round(totalSize, 2)} {fileSize}";
        }

        /// <summary>
        /// Uses the same thresholds as SizeConverter but stops at GB and returns the rounded number
        /// and unit name separately.
        /// </summary>
        public static Tuple<double, string> ToMetric(this double itemSize)
        {
            itemSize /= 1024;
            var fileSize = SizeMetric.KB;
            if (itemSize > 100)
            {
                fileSize = SizeMetric.MB;
                itemSize /= 1024;
                if (itemSize > 100)
                {
                    fileSize = SizeMetric.GB;
                    itemSize /= 1024;
                }
            }
            return new Tuple<double, string>(Math.Round(itemSize, 2), fileSize.ToString());
        }

        /// <summary>
        /// Divides bytes by 1024 twice, so 1048576 gives 1.
        /// </summary>
        public static double ToMegaBytes(this double itemSize)
        {
            itemSize = itemSize / 1024 / 1024;
            return Math.Round(itemSize, 2);
        }
    }
}
