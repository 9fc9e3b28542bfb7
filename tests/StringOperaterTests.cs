/*
 * Checks StringOperater's checksum appending, word extraction from replies and bit-to-message
 * mapping on fixed frames.
 */
using Infrastructure.Services;
using Xunit;

namespace Tests
{
    public class StringOperaterTests
    {
        private readonly StringOperater _operater = StringOperater.Insstance;

        [Fact]
        public void GenerateCRC_AppendsModbusCrcLowByteFirst()
        {
            // Both expected frames are the input followed by two checksum bytes.
            Assert.Equal("0A 10 7D 00 00 01 02 00 01 B9 A7", _operater.GenerateCRC("0A 10 7D 00 00 01 02 00 01"));
            Assert.Equal("04 03 4E 21 00 06 82 BF", _operater.GenerateCRC("04 03 4E 21 00 06"));
            // Word tokens and doubled spaces, as the device frames are written.
            Assert.Equal("0A 10 7D 00 00 01 02 00 01 B9 A7", _operater.GenerateCRC("0A  10 7D00 0001 02 0001"));
            Assert.Equal(_operater.StrToHexByte("04 03 4E 21 00 06 82 BF"), _operater.GenerateCRCB("04 03 4E 21 00 06"));
        }

        [Fact]
        public void OriginalBytesToDataArray_ReturnsTheWordsOfAReadReply()
        {
            // The third byte, 04, counts four data bytes, so the reply holds the two words 0001
            // and FFFF.
            var reply = _operater.GenerateCRCB("04 03 04 00 01 FF FF");
            Assert.Equal(new[] { "0001", "FFFF" }, _operater.OriginalBytesToDataArray(reply, 2));
            // A reply with fewer words than asked for gives nothing.
            Assert.Null(_operater.OriginalBytesToDataArray(reply, 3));
        }

        [Fact]
        public void AnalyBitMessage_NamesEverySetBitLowestFirst()
        {
            var messages = new[] { "Over load", "Over temperature", "Battery low" };
            // 0005 has bits 0 and 2 set, so messages 0 and 2 are joined, each ending in a
            // semicolon.
            Assert.Equal("Over load;Battery low;", _operater.AnalyBitMessage("0005", messages));
            // 0008 sets only bit 3, past the three messages, so nothing is named.
            Assert.Equal(string.Empty, _operater.AnalyBitMessage("0008", messages));
        }
    }
}
