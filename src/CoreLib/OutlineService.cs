/*
 * Encodes a Guid's 16 bytes as z-base-32 text using Wiry.Base32, and makes such a string from a
 * new Guid.
 */
using System;
using System.Collections.Concurrent;
using Utils;
using Wiry.Base32;
namespace CoreLib
{
    public static class OutlineService
    {
        /// <summary>
        /// 将Guid编码为短字符串
        /// </summary>
        public static string NavigateCondition(this Guid g)
        {
            return Base32Encoding.ZBase32.GetString(g.ToByteArray());
        }
        public static string UpdateOutline()
        {
            return Guid.NewGuid().NavigateCondition();
        }
    }
}
