// Stands in for the lock (a device): its bootloader, which speaks binary NTG frames
// (ESC STX ... ESC ETX, ESC doubled inside, CRC-16/X-25 over header and data, high byte first).
using System.Text;

partial class Lock
{
    private const byte Esc = 0x1B, Stx = 0x02, Etx = 0x03;

    private int _nextBlock, _imageKind, _imageLength, _imageReceived, _firmwareBlocks;
    private string _imageVersion = "";

    /// <summary>Answers each complete frame in the input and removes it; other bytes are dropped.</summary>
    public IEnumerable<byte[]> TakeNtgFrames(List<byte> input)
    {
        while (RebootIntoBootloader == null)
        {
            int start = 0;
            while (start + 1 < input.Count && !(input[start] == Esc && input[start + 1] == Stx))
                start++;
            input.RemoveRange(0, start);
            var content = new List<byte>();
            int end = -1;
            for (int i = 2; i + 1 < input.Count && end < 0; i++)
            {
                if (input[i] != Esc)
                    content.Add(input[i]);
                else if (input[i + 1] == Etx)
                    end = i + 2;
                else
                    content.Add(input[++i]);
            }
            if (end < 0)
                yield break;
            input.RemoveRange(0, end);
            yield return AnswerFrame(content.ToArray());
        }
    }

    private byte[] AnswerFrame(byte[] c)
    {
        static int AddressLength(int code) => code == 3 ? 4 : code;
        int pos = 5 + AddressLength(c.Length > 0 ? c[0] >> 6 & 3 : 0) + AddressLength(c.Length > 0 ? c[0] >> 4 & 3 : 0);
        byte[] transaction = c.Length > pos + 1 && (c[0] & 0x08) != 0 ? c[pos..(pos + 2)] : [];
        pos += transaction.Length;
        bool blocks = c.Length > 1 && (c[1] & 0x80) != 0;
        int length = c.Length > 1 ? c[1] & 0x7F : 0, dataLength = length;
        if (blocks && c.Length > pos + 1)
        {
            dataLength = c[pos] | c[pos + 1] << 8;
            pos += 2;
            length *= 16;
        }
        ushort code = c.Length > 3 ? (ushort)(c[2] << 8 | c[3]) : (ushort)0xFFFF;
        if (c.Length < 7 || c.Length != pos + length + 2 || dataLength > length || Crc(c[..^2]) != (c[^2] << 8 | c[^1]))
            return Frame(code, transaction, [], true);

        byte[] data = c[pos..(pos + dataLength)];
        byte[]? answer = code switch
        {
            0x0800 => [.. Encoding.ASCII.GetBytes(Field(_firmware, 5) + Field(Hardware, 5) + Field(_bootloader, 5) + Field(_serialNumber, 10) + $"{1100000 + _type:D8}"), (byte)_type, 1],
            0x0906 => [LoadBlock(data)],
            0x0901 => ExitBootloader(),
            _ => null,
        };
        return Frame(code, transaction, answer ?? [], answer == null);
    }

    private static string Field(string text, int length) => text.PadRight(length)[..length];

    private byte[] ExitBootloader()
    {
        RebootIntoBootloader = false;
        return [0];
    }

    /// <summary>
    /// Takes one block of an image: block 1 is the image header (kind: 1 = bootloader, else
    /// firmware; image length as uint32, little endian; version, 5 ASCII characters), the blocks
    /// after it the image. Once the whole image is in, the lock installs it and restarts: into its
    /// bootloader after a bootloader image, into the new firmware after a firmware image.
    /// 0 = taken; 2 = refused (no header, or a block out of order).
    /// </summary>
    private byte LoadBlock(byte[] data)
    {
        int block = data.Length >= 2 ? data[0] | data[1] << 8 : -1;
        if (block == 1 && data.Length >= 12)
        {
            (_imageKind, _imageLength, _imageVersion) = (data[2], BitConverter.ToInt32(data, 3), Encoding.ASCII.GetString(data, 7, 5).Trim());
            (_imageReceived, _nextBlock) = (0, 2);
            return 0;
        }
        if (block != _nextBlock || block < 2)
            return 2;
        _nextBlock++;
        _firmwareBlocks++;
        _imageReceived += data.Length - 2;
        if (_imageReceived >= _imageLength)
        {
            if (_imageKind == 1)
                _bootloader = _imageVersion;
            else
                _firmware = _imageVersion;
            Console.WriteLine($"installed {(_imageKind == 1 ? "bootloader" : "firmware")} {_imageVersion}, {_imageReceived} bytes; {_firmwareBlocks} blocks received");
            RebootIntoBootloader = _imageKind == 1;
        }
        return 0;
    }

    private static byte[] Frame(ushort code, byte[] transaction, byte[] data, bool error)
    {
        var frame = new List<byte> { (byte)(transaction.Length > 0 ? 0x08 : 0), (byte)data.Length, (byte)(code >> 8), (byte)code, (byte)(error ? 0xC0 : 0x80) };
        frame.AddRange(transaction);
        frame.AddRange(data);
        ushort crc = Crc(frame.ToArray());
        frame.AddRange([(byte)(crc >> 8), (byte)crc]);
        var framed = new List<byte> { Esc, Stx };
        foreach (byte b in frame)
        {
            framed.Add(b);
            if (b == Esc)
                framed.Add(Esc);
        }
        framed.AddRange([Esc, Etx]);
        return framed.ToArray();
    }

    /// <summary>ISO/IEC 13239 (CRC-16/X-25): polynomial 0x1021 reflected, start 0xFFFF, result inverted.</summary>
    private static ushort Crc(byte[] data)
    {
        ushort crc = 0xFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0x8408) : (ushort)(crc >> 1);
        }
        return (ushort)~crc;
    }
}
