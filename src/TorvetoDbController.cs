/*
 * Opens, creates and closes the program's database, and tells subscribers when each of these
 * happens. Local files and server databases both pass through CheckVersion, which reads their Meta
 * record through TorvetoDbContext and compares it with DatabaseMeta.Current. Only an exact match
 * leads to a connection. The active connection lives in TorvetoDbContext rather than in this
 * object, and HasDbConnection and CurrentDbPath read it back from there. Each event fires only
 * after the context has been updated.
 */
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.Data.Sqlite;
using System;
using System.Data.Common;
using System.IO;
using File = System.IO.File;

namespace IxdaVel.TeltaTor
{
    public class TorvetoDbController
    {
        public TorvetoDbConnectionResult CreateLocalDb(string dbPath)
        {
            // The comparison is exact and case-sensitive, so a path ending in .DB, or one with no
            // extension, is rejected before anything is deleted.
            if (Path.GetExtension(dbPath) != ".db")
            {
                return TorvetoDbConnectionResult.FailureResult("输入的文件扩展名不正确");
            }

            try
            {
                // Creating a database replaces any existing file at the path. The old data is lost
                // before initialisation runs. Pooled connections still hold the old file open, so
                // they are let go first.
                SqliteConnection.ClearAllPools();
                if (File.Exists(dbPath)) { File.Delete(dbPath); }
            }
            catch (IOException ex)
            {
                return TorvetoDbConnectionResult.FailureResult("文件读写错误：" + ex.Message);
            }
            catch (Exception ex)
            {
                return TorvetoDbConnectionResult.FailureResult("创建数据库时发生系统错误：" + ex.Message);
            }
            // Exceptions from initialisation are not caught here and reach the caller; the event
            // fires only if initialisation completes.
            TorvetoDbContext.EnsureInitLocalDb(dbPath);
            ConnectToLocalDbEvent?.Invoke();
            return TorvetoDbConnectionResult.SuccessResult;
        }

        /// <summary>
        /// 连接到本地数据库
        /// </summary>
        /// <param name="dbPath">数据库文件路径</param>
        /// <returns>成功时返回true；否则返回false并返回错误原因</returns>
        public TorvetoDbConnectionResult ConnectToLocalDb(string dbPath)
        {
            // Existence is tested before the extension, so a missing file reports that it does not
            // exist whatever its name.
            if (!File.Exists(dbPath))
            {
                return TorvetoDbConnectionResult.FailureResult("文件不存在");
            }

            if (Path.GetExtension(dbPath) != ".db")
            {
                return TorvetoDbConnectionResult.FailureResult("文件的扩展名不正确");
            }

            // For local databases the file path itself is passed where CheckVersion expects a
            // connection string.
            TorvetoDbCheckResult checkResult = CheckVersion(dbPath, isLocal: true);

            if (!checkResult.Valid)
            {
                return TorvetoDbConnectionResult.FailureResult(checkResult.Message);
            }

            switch (checkResult.Result)
            {
                case TorvetoDbCheckResult.VersionResult.Equals:
                    TorvetoDbContext.EnsureInitLocalDb(dbPath);
                    ConnectToLocalDbEvent?.Invoke();
                    return TorvetoDbConnectionResult.SuccessResult;

                case TorvetoDbCheckResult.VersionResult.Older:
                    return UpgradeLocalDb(dbPath);

                case TorvetoDbCheckResult.VersionResult.Newer:
                    return TorvetoDbConnectionResult.FailureResult("该数据库文件是用较新版本的软件生成的，无法在当前版本中打开");

                default:
                    return TorvetoDbConnectionResult.FailureResult("无法识别该数据库文件的版本");
            }
        }

        /// <summary>
        /// 连接到服务器数据库
        /// </summary>
        /// <param name="url">服务器地址</param>
        /// <param name="dbName">数据库名</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public TorvetoDbConnectionResult ConnectToServerDb(string url, string dbName, string username, string password)
        {
            string cnnStr = BuildConnectionString(url, dbName, username, password);
            TorvetoDbCheckResult checkResult = CheckVersion(cnnStr, isLocal: false);

            if (!checkResult.Valid)
            {
                return TorvetoDbConnectionResult.FailureResult(checkResult.Message);
            }

            // Every valid result other than Equals ends here with the same message, so older and
            // newer server databases are both refused without telling them apart.
            if (checkResult.Result == TorvetoDbCheckResult.VersionResult.Equals)
            {
                TorvetoDbContext.ConnectToServerDb(cnnStr);
                ConnectToServerDbEvent?.Invoke();
                return TorvetoDbConnectionResult.SuccessResult;
            }
            else
            {
                return TorvetoDbConnectionResult.FailureResult("无法识别该数据库文件的版本");
            }
        }

        public void CloseDbConnection()
        {
            // Handlers run only after the stored path has been cleared.
            TorvetoDbContext.ClearDbPath();
            CloseDbEvent?.Invoke();
        }

        /// <summary>
        /// Reads the shared context, so it reflects a connection made through any controller
        /// instance.
        /// </summary>
        public bool HasDbConnection => TorvetoDbContext.Available;

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string CurrentDbPath => TorvetoDbContext.CurrentConnectionString;

        private string BuildConnectionString(string url, string dbName, string username, string password)
        {
            var builder = new DbConnectionStringBuilder();
            // Null arguments become empty values, so the builder always receives all four keys.
            // The builder quotes values that contain separators, and a trailing semicolon is
            // appended to its output.
            builder["Server"] = url ?? string.Empty;
            builder["Database"] = dbName ?? string.Empty;
            builder["User Id"] = username ?? string.Empty;
            builder["Password"] = password ?? string.Empty;
            return builder.ConnectionString + ";";
        }

        private TorvetoDbCheckResult CheckVersion(string connectionString, bool isLocal)
        {
            Meta meta = TorvetoDbContext.GetMeta(connectionString, isLocal);

            // A missing record or a version of zero or below means the source is not one of the
            // program's databases. This is reported as invalid, which InvalidResult pairs with
            // Unknown.
            if (meta == null || meta.Version <= 0)
            {
                return TorvetoDbCheckResult.InvalidResult("该文件不是有效的灌浆数据库文件");
            }
            else if (meta == DatabaseMeta.Current)
            {
                return TorvetoDbCheckResult.ValidResult(TorvetoDbCheckResult.VersionResult.Equals);
            }
            else if (meta < DatabaseMeta.Current)
            {
                return TorvetoDbCheckResult.ValidResult(TorvetoDbCheckResult.VersionResult.Older);
            }
            else
            {
                return TorvetoDbCheckResult.ValidResult(TorvetoDbCheckResult.VersionResult.Newer);
            }
        }

        private TorvetoDbConnectionResult UpgradeLocalDb(string dbPath)
        {
            return TorvetoDbConnectionResult.FailureResult("该数据库文件是用较旧版本的软件生成的，无法在当前版本中打开");
        }

        /// <summary>
        /// Events are raised with a null check, so having no subscribers is fine.
        /// ConnectToLocalDbEvent fires after both creating and opening a local file.
        /// </summary>
        public event DbEventHandler ConnectToLocalDbEvent;

        public event DbEventHandler ConnectToServerDbEvent;

        public event DbEventHandler CloseDbEvent;

        public delegate void DbEventHandler();
    }
}
