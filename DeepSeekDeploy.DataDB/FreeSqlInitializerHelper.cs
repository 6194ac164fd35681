/*
 * Opens the application's FreeSql connection to a local SQLite file and echoes every executed SQL
 * command to the console. It then makes sure the Conversation and MessageCollection tables exist.
 * InitializeDatabase must run before FreeSqlInstance is read, because the property stays null
 * until then. Each call builds a new instance and replaces the stored one.
 */
using DeepSeekDeploy.DataDB.Models;
using FreeSql;
using System;

namespace DeepSeekDeploy.DataDB
{
    public class FreeSqlInitializerHelper
    {
        // 单例模式
        public static FreeSqlInitializerHelper Instance => _instance.Value;

        // 懒加载的FreeSql实例
        private static Lazy<FreeSqlInitializerHelper> _instance { get; set; } = new Lazy<FreeSqlInitializerHelper>(() => new FreeSqlInitializerHelper());


        // 公开的FreeSql实例属性
        public IFreeSql FreeSqlInstance { get; private set; }

        // 初始化方法
        public IFreeSql InitializeDatabase()
        {
            // The result is written to Instance rather than this, so calling the method on any
            // object still fills the shared singleton.
            Instance.FreeSqlInstance = new FreeSqlBuilder()
                .UseConnectionString(FreeSql.DataType.Sqlite, "Data Source=OfficeAiAssistant.db;")  // 替换为你的数据库连接字符串
                .UseAutoSyncStructure(true)  // 启用自动结构同步
                .UseMonitorCommand(cmd => Console.WriteLine("SQL: " + cmd.CommandText))  // 启用SQL监控
                .Build();

            Instance.FreeSqlInstance.Ado.ExecuteConnectTest();

            if (null == Instance.FreeSqlInstance.Ado)
            {
                throw new Exception("数据库连接池初始化失败");
            }

            // Syncing explicitly here creates or alters both tables at startup instead of waiting
            // for the automatic sync on first use.
            Instance.FreeSqlInstance.CodeFirst.SyncStructure<Conversation>();
            Instance.FreeSqlInstance.CodeFirst.SyncStructure<MessageCollection>();
            return Instance.FreeSqlInstance;
        }

    }
}
