/*
 * Checks small shared helpers: ServiceType lookup by app name, epoch conversion of DateTime values
 * of each Kind, logging into test.log, and TLV encoding and parsing.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Common.WhiteboxAES;
using LandeRen.Foundation.Web;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LandeRen.Foundation.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ServiceTypeIsFoundByAppNameIgnoringCase()
        {
            Assert.Same(ServiceType.USER_MANAGEMENT_SERVICE, ServiceType.getFromAppName("UMS"));
            // Unknown names and null both give null instead of throwing.
            Assert.Null(ServiceType.getFromAppName("nope"));
            Assert.Null(ServiceType.getFromAppName(null));
        }

        [Fact]
        public void EpochTimeOfUtcAndLocalValuesIsTheSame()
        {
            DateTime utc = new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc);
            Assert.Equal(1000, utc.GetTime());
            // One second after the epoch must be 1000 ms whatever the Kind, so local values are
            // converted back to UTC and Unspecified values are read as UTC.
            Assert.Equal(1000, utc.ToLocalTime().GetTime());
            Assert.Equal(1, utc.ToLocalTime().GetTimeInSeconds());
            Assert.Equal(1000, DateTime.SpecifyKind(utc, DateTimeKind.Unspecified).GetTime());
        }

        [Fact]
        public void LogWritesToTheConfiguredFile()
        {
            string marker = Guid.NewGuid().ToString();
            Log.WriteInformation("info " + marker);
            Log.WriteError("error " + marker);
            // Shutdown flushes and closes the appenders, so the file is complete before it is
            // read.
            log4net.LogManager.Shutdown();
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.log"));
            Assert.Contains("INFO info " + marker, text);
            Assert.Contains("ERROR error " + marker, text);
        }

        [Fact]
        public void TlvSequenceEncodesParsesFindsAndDeletes()
        {
            TLV sequence = new TLV(TLV.Tag.SEQUENCE);
            sequence.append(TLV.Tag.INTEGER, new byte[] { 7 });
            sequence.append(TLV.Tag.OCTET_STRING, new byte[300]);
            byte[] encoded = sequence.getTLV();
            // Lengths over 127 take the long form 0x82 plus two bytes. The OCTET STRING's 300
            // bytes give 0x01 0x2C. The SEQUENCE holds 3 bytes for 02 01 07 plus 4 + 300 for the
            // string, which is 307, or 0x01 0x33.
            Assert.Equal(new byte[] { 0x30, 0x82, 0x01, 0x33, 0x02, 0x01, 0x07, 0x04, 0x82, 0x01, 0x2C }, encoded.Take(11).ToArray());

            TLV parsed = new TLV(encoded);
            Assert.Equal(2, parsed.getSize());
            Assert.Equal(new byte[] { 7 }, parsed.find(TLV.Tag.INTEGER).getValue());
            Assert.Equal(300, parsed.find(TLV.Tag.OCTET_STRING).getValue().Length);
            parsed.deleteByTag(TLV.Tag.INTEGER);
            Assert.Null(parsed.find(TLV.Tag.INTEGER));
            Assert.Equal(1, parsed.getSize());
        }
    }
}
