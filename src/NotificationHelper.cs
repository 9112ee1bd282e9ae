/*
 * Makes a six-digit code with StringUtils.randNumString and stores it in the Redis service under
 * the phone number. Use must be called first to supply the client.
 */
using System;


using Cutils;
using TML.CS.Clients.RedisService;

namespace HotlineCore
{
    public class NotificationHelper
    {
        RedisServiceClient RedisServiceClient;
        /// <summary>
        /// Returns this, so it can be chained right after construction.
        /// </summary>
        public NotificationHelper Use(RedisServiceClient rsc)
        {
            RedisServiceClient = rsc;
            return this;
        }

        public Object create_and_send_otp_to_phone(string appid, string phoneNo)
        {
            var code = StringUtils.randNumString(6);

            // Without a client, returns a new a<String, String> built from err and a message
            // instead of throwing; otherwise returns true after the set.
            if (RedisServiceClient == null)
                return new a<String, String>("err", "Redis Service was not set");

            RedisServiceClient.set(phoneNo, code);

            return true;
        }
        public NotificationHelper()
        {
        }
    }
}
