/*
 * This test checks that company and user profiles still load while the primary Redis is shut down.
 * It caches both profiles, waits for the user key to reach the replica, stops the primary with
 * redis-cli, and starts it again in a finally block so later tests have a primary.
 */
using System.Diagnostics;
using System.Threading;
using Core.Util;
using Dallanix;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// DisableParallelization keeps tests in this collection from running alongside other
    /// collections while the primary is down.
    /// </summary>
    [CollectionDefinition("Redis primary down", DisableParallelization = true)]
    public class RedisPrimaryDown
    {
    }

    /// <summary>
    /// Stops the primary Redis, so it runs apart from the other tests, and starts it again after.
    /// </summary>
    [Collection("Redis primary down")]
    public class RedisReplicaTests
    {
        /// <summary>
        /// The "Redis" setting must be host:port; for "localhost:6379" this gives "6379".
        /// </summary>
        private static readonly string Port = ConfigurationManager.GetAppSetting("Redis").Split(':')[1];

        /// <summary>
        /// Run blocks until the program exits, so the shutdown is finished before the asserts and
        /// the restart before the next test; the exit code is not checked.
        /// </summary>
        private static void Run(string program, string arguments)
        {
            using (var process = Process.Start(program, arguments))
            {
                process.WaitForExit();
            }
        }

        [Fact]
        public void ProfilesAreReadFromTheReplicaWhenThePrimaryThrows()
        {
            var start = new RequestStart();
            var company = Stores.Company(true);
            var userId = Stores.NewId();
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile { Company = company });
            Stores.Cache("User:" + userId + ":profile", new UserProfile { Id = userId, UserName = "replicated" });
            // The loop polls the replica at most 100 times, 100 ms apart, about ten seconds, then
            // goes on whether or not the key arrived.
            for (int i = 0; i < 100 && !RedisReplicaService.Connect().KeyExists("User:" + userId + ":profile"); i++)
            {
                Thread.Sleep(100);
            }

            // nosave stops the primary without writing a snapshot.
            Run("redis-cli", "-p " + Port + " shutdown nosave");
            try
            {
                Assert.Equal(company.NameLocal, start.CompanyService.GetCompanyProfile(company.Id).Company.NameLocal);
                Assert.Equal("replicated", start.UserService.GetProfile(userId).UserName);
            }
            finally
            {
                // The restart uses the same port with no snapshot or append-only file, and
                // daemonize lets Run return at once.
                Run("redis-server", "--port " + Port + " --repl-diskless-sync-delay 0 --save '' --appendonly no --dir /tmp --daemonize yes --logfile /tmp/redis-" + Port + ".log");
            }
        }
    }
}
