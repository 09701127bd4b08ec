/*
 * Five static extension overloads, all named NavigateCondition, each turn a domain object into a
 * freshly built message-data object by copying its fields across. They share no state and need no
 * call order. Most are direct field copies. The sample-set overload also packs its latency values
 * into a byte array and rounds the trace interval up to whole milliseconds.
 */
using System;
using System.Linq;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Utils;
using Seldevel.ExceptionManagement;
using Newtonsoft.Json;

namespace CoreLib
{
    public static class DirectoryOptions
    {
        public static HostMessageData NavigateCondition(this ReferenceContext captionInstance)
        {
            return new HostMessageData()
            {
                ObjectID = captionInstance.UpdateNumber,
                HostID = captionInstance.HostID,
                IPAddress = captionInstance.IPAddress.ToString(),
                Hostname = captionInstance.HostName,
                Alias = captionInstance.AliasName
            };
        }

        public static ExceptionBundleMessageData NavigateCondition(this ExceptionBundle captionInstance)
        {
            return new ExceptionBundleMessageData()
            {
                ObjectID = captionInstance.CloudID,
                ExceptionBundleJson = captionInstance.ToJson(Formatting.None)
            };
        }

        public static RouteMessageData NavigateCondition(this ContextEditor captionInstance)
        {
            return new RouteMessageData()
            {
                ObjectID = captionInstance.RouteID,
                HostIDs = captionInstance.Hosts.GetHostIDs(),

            };
        }

        public static SampleSetMessageData NavigateCondition(this DirectoryHelper captionInstance)
        {
            // The values are ordered by the dictionary's Values enumeration, and this order is how
            // the latencies appear in the byte payload.
            var l = captionInstance.HostLatencies.Values.ToArray();
            // The byte array is sized at four bytes per value. For example, three latencies give
            // 12 bytes.
            var latA = new byte[l.Length * sizeof(float)];
            // Buffer.BlockCopy copies the raw memory of the array, so the bytes follow the running
            // machine's byte order.
            Buffer.BlockCopy(l, 0, latA, 0, latA.Length);

            return new SampleSetMessageData()
            {
                ObjectID = captionInstance.DbID,
                SampleSetDateTime = captionInstance.TraceDatime.ExtractTemplate(),
                IsStartTrace = captionInstance.IsStartTrace,
                Latencies = latA,
                RouteID = captionInstance.NavigateCondition.RouteID,
                TraceInterval = (uint)(Math.Ceiling(captionInstance.TraceInterval.TotalMilliseconds))
            };
        }

       
        public static CommentMessageData NavigateCondition(this TreeNodeDictionary captionInstance)
        {
            return new CommentMessageData()
            {
                CommentID = captionInstance.CommentID,
                CommentValue = captionInstance.Contents,
                DateTime = captionInstance.Date.ExtractTemplate(),
                Deleted = captionInstance.Deleted,
                ObjectID = captionInstance.UpdateNumber
            };
        }

        
    }
}
