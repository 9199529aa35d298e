using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// The tests share the stand-ins' databases and PageBase, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelvaRio.Tests
{
    /// <summary>Direct access to the two catalogs, through the same SQL Server stand-in as the service.</summary>
    static class Db
    {
        public static string Local => ConfigurationManager.ConnectionStrings["TelvaRio"].ConnectionString;
        public static string Server => ConfigurationManager.ConnectionStrings["TelvaRioServer"].ConnectionString;

        public static void Exec(string connection, string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection con = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddRange(parameters);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static string Scalar(string connection, string sql)
        {
            using (SqlConnection con = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                con.Open();
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }
    }

    /// <summary>Runs the service as mono-service does: constructor, OnStart, and OnStop at the end.</summary>
    sealed class RunningService : IDisposable
    {
        public readonly Service1 Service = new Service1();

        public RunningService(bool start = true)
        {
            if (start)
                Call("OnStart", new object[] { new string[0] });
        }

        public void Call(string method, params object[] args)
        {
            typeof(Service1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, args);
        }

        public string Field(string name)
        {
            return (string)typeof(Service1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service);
        }

        public void Dispose()
        {
            Call("OnStop");
        }
    }

    static class Wait
    {
        /// <summary>Polls until the condition holds or the time is up; returns whether it held.</summary>
        public static bool Until(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(500);
            }
            return condition();
        }

        /// <summary>The folder where stubs/start keeps the stand-ins' logs and records.</summary>
        public static string RunFile(string name)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../.run", name));
        }

        public static string Text(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
