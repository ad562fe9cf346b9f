/*
 * Keeps one process-wide Redis connection to the endpoint named by the "RedisReplica" setting.
 * CompanyService reads from it when the primary read throws. The static constructor only builds
 * the options and the Lazy, so the real connect happens on the first access to Connection.
 * AbortOnConnectFail false lets the connect return a multiplexer that keeps retrying instead of
 * throwing when the server is down. The default thread-safe Lazy creates the connection once. If
 * the factory throws, Lazy stores that exception and throws it again on every later access.
 * Connect logs failures and throws them again.
 */
using Core.Util;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;
namespace Dallanix
{
    public class RedisReplicaService
    {
        private static string _redisEndPoint;
        private static Lazy<ConnectionMultiplexer> LazyConnection;
        static RedisReplicaService()
        {
            _redisEndPoint = ConfigurationManager.GetAppSetting("RedisReplica");

            try
            {
                var configurationOptions = new ConfigurationOptions
                {
                    EndPoints =
        {
            _redisEndPoint
        },
                    AbortOnConnectFail = false
                };
                LazyConnection = new Lazy<ConnectionMultiplexer>(() =>
                {
                    return ConnectionMultiplexer.Connect(configurationOptions);
                });
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        public static ConnectionMultiplexer Connection
        {
            get
            {
                return LazyConnection.Value;

            }
        }

        public static IDatabase Connect()
        {
            IDatabase result;
            try
            {

                result = Connection.GetDatabase();
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                throw ex;
            }
            return result;
        }
    }
}
