/*
 * Two exception types separate configuration failures from licensing failures, each passing its
 * message to the CloudConnectException base.
 */
using Seldevel.Controller;

namespace Seldevel.Settings
{
    public class CloudConnectConfigException : CloudConnectException
    {
        public CloudConnectConfigException(string message) : base(message) { }
    }

    public class CloudConnectLicenseException : CloudConnectException
    {
        public CloudConnectLicenseException(string message) : base(message) { }
    }
}
