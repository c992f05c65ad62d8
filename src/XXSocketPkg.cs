/// <summary>
/// 一个socket包: 8字节包头(大端) 包体长度int32, idx uint16, cmd uint16, 然后包体
/// </summary>
public class XXSocketPkg
{
    public int headLen = 8;
    public byte[] headBuff = new byte[8];
    public int headIdx;
    public byte[] bodyBuff;
    public int bodyBuffLen;
    public int bodyIdx;
    public int idx;
    public int cmd;

    //包头接收完成
    public void HeadRecvEnd()
    {
        // The length is big-endian, so header bytes 00 00 01 02 give a body length of 258.
        bodyBuffLen = (headBuff[0] << 24) | (headBuff[1] << 16) | (headBuff[2] << 8) | headBuff[3];
        // idx and cmd are unsigned 16-bit values, from 0 to 65535.
        idx = (headBuff[4] << 8) | headBuff[5];
        cmd = (headBuff[6] << 8) | headBuff[7];
        bodyBuff = new byte[bodyBuffLen];
    }

    public void XXSktPkg_Reset()
    {
        // headBuff and headLen are kept, and the next header is read into the same buffer from
        // position 0.
        headIdx = 0;
        bodyBuff = null;
        bodyBuffLen = 0;
        bodyIdx = 0;
        idx = 0;
        cmd = 0;
    }
}
