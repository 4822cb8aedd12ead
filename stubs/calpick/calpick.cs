// Stand-in for calpick.exe, the calibration tool that IP_Monitor starts. It plays the client
// side of IP_Monitor's protocol on 127.0.0.1:44793 (integers 4 bytes, high byte first): asks
// for the calibration values (0x4D1) and the camera image (0x4D3), works the new calibration out
// of them, saves it (0x4D2: calib.bin into the folder the server names, then status 0 and the
// thirteen values), waits for the server's final 0 and sends exit (0x4D4).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Sockets;

static class CalPick
{
    static Stream net;

    static int Main()
    {
        using (TcpClient client = new TcpClient("127.0.0.1", 44793))
        {
            net = client.GetStream();

            Send(0x4D1);
            Expect0();
            string calibFolder = ReadString();
            int height = ReadInt(), offset = ReadInt(), width = ReadInt(), hfov = ReadInt();
            ReadInt();  // vertical field of view: the box needs only the horizontal one
            byte[] oldCalib = File.Exists(Path.Combine(calibFolder, "calib.bin")) ? File.ReadAllBytes(Path.Combine(calibFolder, "calib.bin")) : new byte[0];

            Send(0x4D3);
            Expect0();
            int imageWidth = ReadInt(), imageHeight = ReadInt();
            ReadInt();  // bits per pixel
            byte[] jpeg = ReadJpeg();
            int horizonRow;
            using (Bitmap image = new Bitmap(new MemoryStream(jpeg)))
                horizonRow = BrightestRow(image);

            // The lane box follows the picture: bottom at 7/8 of the height, top at the
            // brightest row, its width from the field of view and the vehicle width.
            int bottomRow = imageHeight * 7 / 8;
            int halfBottom = Math.Min(imageWidth / 2 - 1, width * 100 / Math.Max(hfov, 1) / 4);
            int halfTop = halfBottom / 3;
            int centre = imageWidth / 2 + offset / 10;
            int[] values = {
                height, offset, width,
                bottomRow, centre - halfBottom, bottomRow, centre + halfBottom, bottomRow - 20,
                horizonRow, centre - halfTop, horizonRow, centre + halfTop, horizonRow + 10 };

            Send(0x4D2);
            Expect0();
            string saveFolder = ReadString().Replace('\\', '/');
            Directory.CreateDirectory(saveFolder);
            List<byte> calib = new List<byte>(oldCalib.Length >= 4 ? new[] { oldCalib[0], oldCalib[1], oldCalib[2], oldCalib[3] } : new byte[4]);
            foreach (int v in values)
                calib.AddRange(Int(v));
            File.WriteAllBytes(Path.Combine(saveFolder, "calib.bin"), calib.ToArray());
            Send(0);
            foreach (int v in values)
                Send(v);
            Expect0();
            Send(0x4D4);
        }
        return 0;
    }

    static int BrightestRow(Bitmap image)
    {
        int best = 0;
        long bestSum = -1;
        for (int y = 0; y < image.Height; y += 2)
        {
            long sum = 0;
            for (int x = 0; x < image.Width; x += 4)
                sum += image.GetPixel(x, y).R;
            if (sum > bestSum) { bestSum = sum; best = y; }
        }
        return best;
    }

    static byte[] Int(int v)
    {
        return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    }

    static void Send(int v)
    {
        net.Write(Int(v), 0, 4);
    }

    static byte[] ReadBytes(int n)
    {
        byte[] b = new byte[n];
        for (int got = 0; got < n; )
        {
            int r = net.Read(b, got, n - got);
            if (r <= 0) throw new IOException("connection closed");
            got += r;
        }
        return b;
    }

    static int ReadInt()
    {
        byte[] b = ReadBytes(4);
        return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
    }

    static void Expect0()
    {
        if (ReadInt() != 0) throw new IOException("the server reported an error");
    }

    static string ReadString()
    {
        ReadBytes(1);
        return System.Text.Encoding.ASCII.GetString(ReadBytes(ReadInt()));
    }

    static byte[] ReadJpeg()
    {
        List<byte> data = new List<byte>();
        while (data.Count < 2 || data[data.Count - 2] != 0xFF || data[data.Count - 1] != 0xD9)
            data.Add(ReadBytes(1)[0]);
        return data.ToArray();
    }
}
