/*
 * Carries the outcome of checking a database's schema version: whether a usable version record was
 * found, a message for the failure case, and how the version compares with the program's own.
 */
namespace IxdaVel.TeltaTor
{
    /// <summary>
    /// 数据库检查结果，用于指示待连接的数据库版本是否可用
    /// </summary>
    public class TorvetoDbCheckResult
    {
        public bool Valid { get; }
        public string Message { get; }
        public VersionResult Result { get; }

        private TorvetoDbCheckResult(bool valid, string message, VersionResult result)
        {
            this.Valid = valid;
            this.Message = message;
            this.Result = result;
        }

        /// <summary>
        /// A valid result always has an empty message, so only the comparison outcome carries
        /// information.
        /// </summary>
        public static TorvetoDbCheckResult ValidResult(VersionResult result) => new TorvetoDbCheckResult(true, string.Empty, result);

        /// <summary>
        /// Invalid results always report Unknown, so callers must test Valid before reading Result.
        /// </summary>
        public static TorvetoDbCheckResult InvalidResult(string message) => new TorvetoDbCheckResult(false, message, VersionResult.Unknown);


        public enum VersionResult
        {
            /// <summary>
            /// 版本相等
            /// </summary>
            Equals = 0,
            /// <summary>
            /// 版本较低
            /// </summary>
            Older = 1,
            /// <summary>
            /// 版本较高
            /// </summary>
            Newer = 2,
            /// <summary>
            /// 无法判断
            /// </summary>
            Unknown = 3,
        }
    }
}
