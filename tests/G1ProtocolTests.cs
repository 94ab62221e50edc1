/*
 * Checks G1Protocol's frame builders and reply parsers against literal byte arrays. Every frame
 * begins 0x75 0x68, then a kind byte (0x01 for read replies, 0x81 for set frames and their acks),
 * an item code, a two-byte payload length and the payload. The tests cover reading each item,
 * building the save and reboot frames, and rejecting short, mis-sized or wrong-item replies.
 * Parsers take values through ref parameters, and the tests show that a parser returning false
 * leaves those values unchanged.
 */
using Xunit;
using static G1Protocol.G1Protocol;

namespace PetWaterPowerDock.Tests
{
    public class G1ProtocolTests
    {
        /// <summary>
        /// 读取：型号、定时、Typec角色和负载模式的回应包，按设备发送的格式。
        /// </summary>
        [Fact]
        public void ReadRepliesGiveItemAndValue()
        {
            // Item 0x01 with length 2 and payload "G1" is the model reply.
            byte[] model = { 0x75, 0x68, 0x01, 0x01, 0x02, 0x00, (byte)'G', (byte)'1' };
            // Starts at a different value so the assertion proves AnalsysBuffer overwrote it.
            DKSYS type = DKSYS.DKSYS_REBOOT;
            string name = "";
            Assert.True(AnalsysBuffer(ref type, model, model.Length));
            Assert.Equal(DKSYS.DKSYS_MODEL, type);
            // Kind byte 0x01 marks a read reply, so this is not a set acknowledgement.
            Assert.False(AnalsysIsSetBuffer(model, model.Length));
            Assert.True(AnalsysBufferToGetModel(ref name, model, model.Length));
            Assert.Equal("G1", name);

            // Item 0x05 carries two bytes, on-duration then off-duration: 10 and 5.
            byte[] timer = { 0x75, 0x68, 0x01, 0x05, 0x02, 0x00, 10, 5 };
            int on = -1, off = -1;
            Assert.True(AnalsysBufferToGetDuration(ref on, ref off, timer, timer.Length));
            Assert.Equal((10, 5), (on, off));

            // Item 0x06 with one byte; value 3 is TC_MODE_DRP.
            byte[] role = { 0x75, 0x68, 0x01, 0x06, 0x01, 0x00, 3 };
            int roleValue = -1;
            Assert.True(AnalsysBufferToGetPowerRole(ref roleValue, role, role.Length));
            Assert.Equal((int)TC_MODE.TC_MODE_DRP, roleValue);

            // Item 0x07 with one byte; value 2 is INLOAD_MODE_DRP_EN.
            byte[] inload = { 0x75, 0x68, 0x01, 0x07, 0x01, 0x00, 2 };
            int inloadValue = -1;
            Assert.True(AnalsysBuffer(ref type, inload, inload.Length));
            Assert.Equal(DKSYS.DKSYS_INLOAD_MODE, type);
            Assert.True(AnalsysBufferToGetInloadValue(ref inloadValue, inload, inload.Length));
            Assert.Equal((int)INLOAD_MODE.INLOAD_MODE_DRP_EN, inloadValue);
        }

        /// <summary>
        /// 保存：三个设置包逐字节，设置回应(0x81)与读取回应(0x01)分开。
        /// </summary>
        [Fact]
        public void SaveFramesAndSetAck()
        {
            // Set frames use the read-reply layout with kind byte 0x81 and the argument bytes as
            // payload.
            Assert.Equal(new byte[] { 0x75, 0x68, 0x81, 0x05, 0x02, 0x00, 10, 5 }, ProtoBufferSetDuration(10, 5));
            Assert.Equal(new byte[] { 0x75, 0x68, 0x81, 0x06, 0x01, 0x00, 1 }, ProtoBufferSetPowerRole((byte)TC_MODE.TC_MODE_SNK));
            Assert.Equal(new byte[] { 0x75, 0x68, 0x81, 0x07, 0x01, 0x00, 0 }, ProtoBufferSetInload((byte)INLOAD_MODE.INLOAD_MODE_OFF));

            // An ack is a header-only frame: kind 0x81, item 0x05, zero length.
            byte[] ack = { 0x75, 0x68, 0x81, 0x05, 0x00, 0x00 };
            DKSYS type = DKSYS.DKSYS_REBOOT;
            Assert.True(AnalsysBuffer(ref type, ack, ack.Length));
            // Item 0x05 maps to DKSYS_TIMER_PARAM whether the frame is a read reply or an ack.
            Assert.Equal(DKSYS.DKSYS_TIMER_PARAM, type);
            Assert.True(AnalsysIsSetBuffer(ack, ack.Length));
        }

        /// <summary>
        /// 重启：重启包和它的回应，回应的类型是DKSYS_REBOOT。
        /// </summary>
        [Fact]
        public void RebootFrameAndAck()
        {
            // The reboot frame is item 0x00 with an empty payload, and its ack is byte-for-byte
            // the same.
            Assert.Equal(new byte[] { 0x75, 0x68, 0x81, 0x00, 0x00, 0x00 }, ProtoBufferReboot);

            byte[] ack = { 0x75, 0x68, 0x81, 0x00, 0x00, 0x00 };
            // Starts at DKSYS_MODEL so that getting DKSYS_REBOOT shows the field was written.
            DKSYS type = DKSYS.DKSYS_MODEL;
            Assert.True(AnalsysBuffer(ref type, ack, ack.Length));
            Assert.Equal(DKSYS.DKSYS_REBOOT, type);
        }

        /// <summary>
        /// 错误：比包头短，长度不符，定时数据不是两个字节，别的项目的回应。
        /// </summary>
        [Fact]
        public void MalformedRepliesAreRejected()
        {
            // Five bytes is one short of the six-byte header, so no item can be read.
            byte[] shortBuffer = { 0x75, 0x68, 0x01, 0x01, 0x00 };
            DKSYS type = DKSYS.DKSYS_REBOOT;
            string name = "unchanged";
            Assert.False(AnalsysBuffer(ref type, shortBuffer, shortBuffer.Length));
            Assert.False(AnalsysBufferToGetModel(ref name, shortBuffer, shortBuffer.Length));

            // The length field claims 3 bytes but only 2 follow, so the model parser rejects it.
            byte[] wrongLength = { 0x75, 0x68, 0x01, 0x01, 0x03, 0x00, (byte)'G', (byte)'1' };
            Assert.False(AnalsysBufferToGetModel(ref name, wrongLength, wrongLength.Length));
            Assert.Equal("unchanged", name);

            // A timer reply needs exactly two payload bytes; with one, both outputs keep -1.
            byte[] oneByteTimer = { 0x75, 0x68, 0x01, 0x05, 0x01, 0x00, 10 };
            int on = -1, off = -1;
            Assert.False(AnalsysBufferToGetDuration(ref on, ref off, oneByteTimer, oneByteTimer.Length));
            Assert.Equal((-1, -1), (on, off));

            // 别的项目的读取回应，不能当作本项目的值
            byte[] hwReply = { 0x75, 0x68, 0x01, 0x02, 0x02, 0x00, (byte)'V', (byte)'1' };
            // Each parser checks the item code, so a well-formed reply for another item is
            // refused.
            byte[] modelReply = { 0x75, 0x68, 0x01, 0x01, 0x02, 0x00, (byte)'G', (byte)'1' };
            byte[] roleReply = { 0x75, 0x68, 0x01, 0x06, 0x01, 0x00, 1 };
            byte[] inloadReply = { 0x75, 0x68, 0x01, 0x07, 0x01, 0x00, 1 };
            byte[] emptyTimerReply = { 0x75, 0x68, 0x01, 0x05, 0x00, 0x00 };
            int value = -1;
            Assert.False(AnalsysBufferToGetModel(ref name, hwReply, hwReply.Length));
            Assert.False(AnalsysBufferToGetHwVer(ref name, modelReply, modelReply.Length));
            Assert.False(AnalsysBufferToGetSwVer(ref name, hwReply, hwReply.Length));
            Assert.False(AnalsysBufferToGetVpVer(ref name, hwReply, hwReply.Length));
            Assert.Equal("unchanged", name);
            Assert.False(AnalsysBufferToGetDuration(ref on, ref off, hwReply, hwReply.Length));
            Assert.False(AnalsysBufferToGetPowerRole(ref value, inloadReply, inloadReply.Length));
            Assert.False(AnalsysBufferToGetInloadValue(ref value, roleReply, roleReply.Length));
            Assert.Equal(-1, value);
            // Same header shape as a reboot ack, but item 0x05 is not 0x00, so it is rejected.
            Assert.False(AnalsysBufferToGetRebootAck(emptyTimerReply, emptyTimerReply.Length));
        }
    }
}
