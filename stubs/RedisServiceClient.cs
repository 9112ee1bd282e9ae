// Stand-in for the maker's TML.CS.Clients.RedisService library: only the members HotlineCore
// calls, handing on to StackExchange.Redis.
using StackExchange.Redis;

namespace TML.CS.Clients.RedisService
{
    public class RedisServiceClient
    {
        private ConnectionMultiplexer mRedis;

        /// <summary>
        /// configuration is a StackExchange.Redis configuration string, e.g. "127.0.0.1:6379".
        /// </summary>
        public RedisServiceClient(string configuration)
        {
            mRedis = ConnectionMultiplexer.Connect(configuration);
        }

        public void set(string key, string value)
        {
            mRedis.GetDatabase().StringSet(key, value);
        }
    }
}
