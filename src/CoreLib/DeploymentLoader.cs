/*
 * Defines an exception type that adds no state or behavior of its own beyond the base Exception.
 */
using MimeKit;


using System;

using System.Net.Http;

using MailKit.Net.Smtp;

namespace CoreLib
{
    public class DeploymentLoader : Exception
    {
        public DeploymentLoader() : base()
        {
        }

        public DeploymentLoader(string captionInstance) : base(captionInstance)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public DeploymentLoader(string captionInstance, Exception uriPosition) : base(captionInstance, uriPosition)
        {
        }
    }
}
