using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace EVTARIX.obvoDex.EVM.Tests
{
    // socat's two pseudo terminals: one linked under SERIAL_BY_ID as a TUSB3410 adapter, the other the board's end
    public sealed class Board : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), Link;
        private readonly Process socat;
        private readonly FileStream input, output; //one FileStream can't both read and write a terminal

        public Board()
        {
            Link = Folder + "/usb-Texas_Instruments_TUSB3410-if00";
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("SERIAL_BY_ID", Folder);
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + Link + " pty,raw,echo=0,link=" + Folder + "/board");
            for (int i = 0; i < 50 && !File.Exists(Folder + "/board"); i++)
                Thread.Sleep(100);
            input = new FileStream(Folder + "/board", FileMode.Open, FileAccess.Read, FileShare.Write);
            output = new FileStream(Folder + "/board", FileMode.Open, FileAccess.Write, FileShare.Read);
        }

        public void Send(params byte[] bytes)
        {
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        public byte[] Receive(int count)
        {
            byte[] bytes = new byte[count];
            Task read = Task.Run(() => { for (int n = 0; n < count; n += input.Read(bytes, n, count - n)) { } });
            Assert.True(read.Wait(5000), "the board received nothing");
            return bytes;
        }

        public void Dispose()
        {
            input.Dispose();
            output.Dispose();
            socat.Kill();
            Directory.Delete(Folder, true);
        }
    }

    // The tests of one class run one after another, as SERIAL_BY_ID is a process-wide setting.
    public class SerialCommTests
    {
        private readonly List<int[]> packets = new List<int[]>();

        private SerialComm Connect()
        {
            SerialComm serialComm = new SerialComm();
            serialComm.PacketReady += p => packets.Add(new[] { p.Command, p.Data1, p.Data2 });
            return serialComm;
        }

        [Fact]
        public void PortIsTheTusb3410EntryElseNone()
        {
            Environment.SetEnvironmentVariable("SERIAL_BY_ID", AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal("None", new SerialComm().PortName);
            using (Board board = new Board())
                Assert.Equal(board.Link, new SerialComm().PortName);
        }

        [Fact]
        public void WriteSendsCommandDataHighByteFirstAndCommandAgain()
        {
            using (Board board = new Board())
            {
                Connect().Write((byte)DSPCommand.LoopPacket, 300, 5);
                Assert.Equal(new byte[] { 1, 1, 0x2C, 0, 5, 1 }, board.Receive(6));
            }
        }

        [Fact]
        public void OnlyFramesWithEqualEndsAndCommandUpTo4RaisePacketReady()
        {
            using (Board board = new Board())
            {
                Connect().RunEvents();
                board.Send(7, 8, 9, 1, 1, 0x2C, 0, 5, 1, 6, 9, 9, 9, 9, 6, 2, 9, 9, 9, 9, 3);
                Thread.Sleep(1000);
                Assert.Equal(new[] { new[] { 1, 300, 5 } }, packets);
            }
        }

        [Fact]
        public void PauseStopsPacketsAndRunDropsTheBacklog()
        {
            using (Board board = new Board())
            {
                SerialComm serialComm = Connect();
                serialComm.RunEvents();
                serialComm.PauseEvents();
                board.Send(2, 0, 1, 0, 2, 2);
                Thread.Sleep(1000);
                Assert.Empty(packets);
                serialComm.RunEvents();
                board.Send(3, 0, 3, 0, 4, 3);
                Thread.Sleep(1000);
                Assert.Equal(new[] { new[] { 3, 3, 4 } }, packets);
            }
        }

        [Fact]
        public void Form1SendsAndListsThePacketTheBoardLoopsBack()
        {
            using (Board board = new Board())
            using (Form1 form = new Form1())
            {
                form.Show();
                Control[] controls = form.Controls[0].Controls.Cast<Control>().ToArray();
                controls.OfType<ComboBox>().Single().SelectedItem = DSPCommand.LoopPacket;
                controls.OfType<NumericUpDown>().First().Value = 300;
                controls.OfType<NumericUpDown>().Last().Value = 5;
                controls.OfType<Button>().Single().PerformClick();
                board.Send(board.Receive(6));
                ListBox list = controls.OfType<ListBox>().Single();
                for (int i = 0; i < 50 && list.Items.Count == 0; i++)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
                Assert.Equal(new object[] { "LoopPacket 300 5" }, list.Items.Cast<object>());
            }
        }
    }
}
