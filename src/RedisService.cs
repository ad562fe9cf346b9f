/*
 * Keeps one process-wide Redis connection to the endpoint named by the "Redis" setting.
 * CompanyService uses it for profile reads and key deletes. The Lazy delays connecting until
 * Connection is first read and then shares that multiplexer across threads. AbortOnConnectFail
 * false makes the connect return even while the server is unreachable, with the multiplexer
 * retrying in the background. If the factory throws, Lazy keeps throwing that same exception on
 * every later access. Connect logs errors and throws them again to the caller.
 */
using Core.Util;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;
namespace Dallanix
{
    public class RedisService
    {
        private static string _redisEndPoint;
        private static Lazy<ConnectionMultiplexer> LazyConnection;
        static RedisService()
        {
            _redisEndPoint = ConfigurationManager.GetAppSetting("Redis");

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
