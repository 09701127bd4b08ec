using System;
using System.Net;
using Seldevel.Netface;
using Xunit;

namespace CoreLib.Tests
{
    public class AlertMaskTests
    {
        [Fact]
        public void SubnetMask_ReadsPrefixMaskAndSingleAddressForms()
        {
            Assert.True(SubnetMask.Create("192.168.0.0/16").Contains(IPAddress.Parse("192.168.44.1")));
            Assert.False(SubnetMask.Create("192.168.0.0/255.255.255.0").Contains(IPAddress.Parse("192.168.1.1")));
            Assert.True(SubnetMask.Create("10.0.0.5").Contains(IPAddress.Parse("10.0.0.5")));
            Assert.False(SubnetMask.Create("10.0.0.5").Contains(IPAddress.Parse("::1")));
        }

        [Fact]
        public void SubnetMask_RefusesTextThatIsNoRange()
        {
            Assert.Throws<FormatException>(() => SubnetMask.Create("10.0.0.0/40"));
        }
    }
}
