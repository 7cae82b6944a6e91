/*
 * Holds whether opening or creating a database succeeded and, on failure, the reason to show.
 */
namespace IxdaVel.TeltaTor
{
    /// <summary>
    /// 数据库连接结果。本类型为dll中的TorvetoDbController类连接本地或服务器数据库时所返回的结果。
    /// </summary>
    public class TorvetoDbConnectionResult
    {
        public bool Success { get; }
        public string Message { get; }

        private TorvetoDbConnectionResult(bool success, string message)
        {
            this.Success = success;
            this.Message = message;
        }

        /// <summary>
        /// Builds a fresh instance on each read, with an empty message.
        /// </summary>
        public static TorvetoDbConnectionResult SuccessResult { get => new TorvetoDbConnectionResult(true, string.Empty); }

        public static TorvetoDbConnectionResult FailureResult(string msg) => new TorvetoDbConnectionResult(false, msg);
    }
}
