using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolnoRel;
using Xunit;

namespace IT_READER.Tests
{
    /// <summary>
    /// The serial line of the tests: a pty pair made by socat, the program's end and the transducer's.
    /// </summary>
    public class linePair : IDisposable
    {
        public const string PROGRAM = "/dev/ttyUSB20";
        public const string TRANSDUCER = "/dev/ttyUSB21";
        Process socat;

        public linePair()
        {
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + PROGRAM + " pty,raw,echo=0,link=" + TRANSDUCER);
            for (int i = 0; i < 50 && !(File.Exists(PROGRAM) && File.Exists(TRANSDUCER)); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
        }

        /// <summary>
        /// Opens the driver on the named port by its index in the driver's list, as the port dialog does.
        /// </summary>
        public static T open<T>(T port, string name) where T : device
        {
            Assert.True(port.open(Array.IndexOf(port.listDevices(), name), 9600));
            return port;
        }

        /// <summary>
        /// Polls the port for count bytes, for at most a second.
        /// </summary>
        public static byte[] receive(device port, int count)
        {
            byte[] bytes = new byte[count];
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < count && watch.ElapsedMilliseconds < 1000; )
                if (port.getByte(ref bytes[i]))
                    i++;
            return bytes;
        }
    }

    [CollectionDefinition("line")]
    public class lineCollection : ICollectionFixture<linePair> { }

    /// <summary>
    /// The transducer's end of the line: a thread that answers each request with what answer makes of it.
    /// </summary>
    public class transducerEnd : IDisposable
    {
        communication line = new communication();
        Thread thread;
        volatile bool running = true;

        public transducerEnd(Func<packet, packet> answer)
        {
            deviceRS232 port = linePair.open(new deviceRS232(), linePair.TRANSDUCER);
            port.flush();
            line.setReaderPort(port);
            thread = new Thread(() =>
            {
                while (running)
                {
                    packet request = new packet();
                    try
                    {
                        line.receivePacket(request, 100);
                    }
                    catch (error)
                    {
                        continue;
                    }
                    packet reply = answer(request);
                    reply.dest = packet.MASTER_ID;
                    reply.sequence = request.sequence;
                    line.sendPacket(reply);
                }
            });
            thread.Start();
        }

        public void Dispose()
        {
            running = false;
            thread.Join();
            line.freeReaderPort();
        }
    }

    /// <summary>
    /// Reaches a form's private controls, fields and handlers, as its own code does.
    /// </summary>
    static class form
    {
        public static T get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void call(object owner, string handler)
        {
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Runs act on the first open form whose type has that name, once a modal loop shows it.
        /// </summary>
        public static void whenShown(string typeName, Action<Form> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
                if (shown == null)
                    return;
                timer.Dispose();
                act(shown);
            };
            timer.Start();
        }
    }
}
