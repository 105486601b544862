/*
 * Checks that Crc16_init in Kermit mode, followed by GetCrc16 on "123456789", gives 0x2189.
 */
using IRwin.Tools;
using Xunit;

namespace IRwin.Tests
{
    public class CrcTests
    {
        [Fact]
        public void KermitCrcOfTheCheckString()
        {
            Crc.Crc16_init(Crc.Crc16Mode.CcittKermit);

            Assert.Equal(0x2189, Crc.GetCrc16("123456789"));
        }
    }
}
