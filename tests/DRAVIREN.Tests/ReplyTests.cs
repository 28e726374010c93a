/*
 * Checks BOCOMB2COPReply.parseXML without a gateway: a document lacking opRep gives -1 with the
 * format error, and a complete one gives 0 and keeps the signData text.
 */
using Xunit;

namespace DRAVIREN.Tests
{
    public class ReplyTests
    {
        [Fact]
        public void ParseXmlWithoutOpRepFails()
        {
            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            Assert.Equal(-1, reply.parseXML("<BOCOMB2C><retCode>0</retCode></BOCOMB2C>"));
            Assert.Equal("XML包格式错:找不到节点opRep", reply.getLastErr());
        }

        [Fact]
        public void ParseXmlKeepsSignData()
        {
            BOCOMB2COPReply reply = new BOCOMB2COPReply();
            Assert.Equal(0, reply.parseXML("<BOCOMB2C><opRep><retCode>0</retCode></opRep><signData>MIIF</signData></BOCOMB2C>"));
            Assert.Equal("MIIF", reply.getSignData());
        }
    }
}
