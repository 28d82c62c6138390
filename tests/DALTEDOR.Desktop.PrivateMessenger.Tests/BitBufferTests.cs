using Xunit;

public class BitBufferTests {
    [Fact]
    public void BitsWrittenReadBackAfterSeek() {
        BitBuffer buffer = new BitBuffer();
        buffer.Allocate(24);
        buffer.WriteBits(new byte[] { 0xA5, 0x3C, 0x0F }, 20);
        buffer.SeekTo(0);
        byte[] read = new byte[3];
        Assert.Equal(20, buffer.ReadBits(read, 20));
        Assert.Equal(new byte[] { 0xA5, 0x3C, 0x0F }, read);
    }
}
