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
    }
}
