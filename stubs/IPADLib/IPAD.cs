// Stand-in for the MagTek IPAD PIN pad and its IPADLib library: the pad is a text file of settings and
// action lines (see README.md). Each call prints "IPAD <call> <message or amount>", the pad's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace IPADLib
{
    public class IPAD : IDisposable
    {
        public event CardRequestCompleteEventHandler CardRequestCompleteEvent;
        public event PINRequestCompleteEventHandler PINRequestCompleteEvent;
        public event GetKeyCompleteEventHandler GetKeyCompleteEvent;
        public event DisplayCompleteEventHandler DisplayCompleteEvent;
        public event DeviceStateChangedEventHandler StateChangedEvent;
        public event SignatureCaptureEventHandler SignatureCaptureCompleteEvent;

        public string DevicePath { get; private set; }
        public string Mfg { get; private set; }
        public string Product { get; private set; }
        public string Serial { get; private set; }
        public string FWVersion { get; private set; }
        public string FWBuild { get; private set; }

        // a request that waits for the customer's action line, or a message shown for its time
        private class Request
        {
            public string Wants;        // the kind of action line that answers it, null for a message
            public DateTime Until;
            public Func<IPADStatus, string, Action> Done;   // makes the completion event from the status and the line
        }

        private static readonly string[] Actions = { "card", "pin", "press", "sig", "manual", "cancel" };
        private readonly object gate = new object();
        private readonly Queue<Action> events = new Queue<Action>();   // raised in order by the pad's thread
        private bool disposed;
        private Request request;
        private int used;               // action lines taken so far
        private DeviceState state = DeviceState.DEV_STATE_IDLE;
        private int status, session;
        private byte[] key, ksn;
        private string pan = "";        // the last card's PAN, for the PIN block

        public void Connect(string path)
        {
            Print("Connect");
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (IOException e)
            {
                throw new IPADException("No IPAD at " + path, e);
            }
            foreach (string line in lines)
            {
                string[] w = line.Trim().Split(new[] { ' ' }, 2);
                string value = w.Length > 1 ? w[1].Trim() : "";
                switch (w[0])
                {
                    case "mfg": Mfg = value; break;
                    case "product": Product = value; break;
                    case "serial": Serial = value; break;
                    case "firmware": FWVersion = value; break;
                    case "build": FWBuild = value; break;
                    case "status": status = Convert.ToInt32(value, 16); break;
                    case "key": key = Hex(value); break;
                    case "ksn": ksn = Hex(value); break;
                }
            }
            DevicePath = path;
            session = 0x80;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void GetStatus()
        {
            Print("GetStatus");
            lock (gate)
                Changed();
        }

        public void EndSession()
        {
            Print("EndSession");
            lock (gate)
            {
                request = null;
                session = 0;
                state = DeviceState.DEV_STATE_IDLE;
                Changed();
            }
        }

        public void SendAmount(AmountType type, string amount)
        {
            Print("SendAmount", type + " " + amount);
            lock (gate)
            {
                session |= 0x01;
                Changed();
            }
        }

        public void RequestCard(int timeout, CardMsg msg, Buzzer buzzer)
        {
            Print("RequestCard", msg);
            Start("card", timeout, DeviceState.DEV_STATE_WAIT_FOR_CARD, (st, line) => CardDone(st, line, false));
        }

        public void RequestManualCardData(int timeout, Buzzer buzzer)
        {
            Print("RequestManualCardData");
            Start("manual", timeout, DeviceState.DEV_STATE_MANUALENTRY,
                (st, line) => CardDone(st, line == null ? null : "|;" + line.Replace(' ', '=') + "?", true));
        }

        /// <summary>
        /// minLength, maxLength, buzzer and options are ignored here, so a pin line of any length,
        /// even an empty one, completes with STATUS_OK; the IPAD itself holds the entry between
        /// minLength and maxLength digits.
        /// </summary>
        public void RequestPIN(int timeout, PinMsg msg, int minLength, int maxLength, Buzzer buzzer, byte options)
        {
            Print("RequestPIN", msg);
            Start("pin", timeout, DeviceState.DEV_STATE_WAIT_FOR_PIN, (st, pin) =>
            {
                PINRequestCompleteEventArgs e = new PINRequestCompleteEventArgs { OpStatus = st };
                if (st == IPADStatus.STATUS_OK)
                {
                    // ISO 9564 format 0: the PIN field XOR the 12 rightmost digits of the PAN less its check digit
                    byte[] block = Hex(("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F'));
                    string digits = new string('0', 13) + pan;
                    byte[] panField = Hex("0000" + digits.Substring(digits.Length - 13, 12));
                    for (int i = 0; i < 8; i++)
                        block[i] ^= panField[i];
                    e.EPB = Encrypt(block.Take(8).ToArray());
                    e.KSN = NextKsn();
                }
                return () => PINRequestCompleteEvent?.Invoke(this, e);
            });
            if ((status & 0x03) != 0)
                End(IPADStatus.STATUS_NOPINKEY, null);
        }

        public void GetResponse(int timeout, ResponseMsg msg, KeyMask keys, Buzzer buzzer)
        {
            Print("GetResponse", msg);
            Start("press", timeout, DeviceState.DEV_STATE_WAIT_FOR_SELECTION, (st, pressed) =>
            {
                GetKeyCompleteEventArgs e = new GetKeyCompleteEventArgs { OpStatus = st };
                if (st == IPADStatus.STATUS_OK)
                    e.key = (FunctionKey)Enum.Parse(typeof(FunctionKey), pressed);
                return () => GetKeyCompleteEvent?.Invoke(this, e);
            });
        }

        public void RequestSig(int timeout, Buzzer buzzer)
        {
            Print("RequestSig");
            Start("sig", timeout, DeviceState.DEV_STATE_SESSION, (st, points) =>
            {
                SignatureCaptureCompleteEventArgs e = new SignatureCaptureCompleteEventArgs { OpStatus = st };
                if (st == IPADStatus.STATUS_OK)
                    e.buffer = points.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse).ToArray();
                return () => SignatureCaptureCompleteEvent?.Invoke(this, e);
            });
        }

        public void Display(int seconds, DisplayMsg msg)
        {
            Print("Display", msg);
            Start(null, seconds, DeviceState.DEV_STATE_DISPLAYING_MSG,
                (st, none) => () => DisplayCompleteEvent?.Invoke(this, new DisplayCompleteEventArgs()));
        }

        public void CancelOperation()
        {
            Print("CancelOperation");
            End(IPADStatus.STATUS_CANCELLED, null);
        }

        public void Dispose()
        {
            Print("Dispose");
            lock (gate)
            {
                disposed = true;
                Monitor.PulseAll(gate);
            }
        }

        private static void Print(string call, object what = null)
        {
            Console.WriteLine(what == null ? "IPAD " + call : "IPAD " + call + " " + what);
        }

        private void Raise(Action raise)
        {
            lock (gate)
            {
                events.Enqueue(raise);
                Monitor.PulseAll(gate);
            }
        }

        // the pad raises the state at each change
        private void Changed()
        {
            DeviceStateChangeEventArgs e = new DeviceStateChangeEventArgs { NewState = state, DeviceSts = status, SessionSts = session };
            Raise(() => StateChangedEvent?.Invoke(this, e));
        }

        private void Start(string wants, int seconds, DeviceState waiting, Func<IPADStatus, string, Action> done)
        {
            lock (gate)
            {
                request = new Request { Wants = wants, Until = DateTime.Now.AddSeconds(seconds), Done = done };
                state = waiting;
                Changed();
            }
        }

        private void End(IPADStatus st, string answer)
        {
            lock (gate)
            {
                if (request == null)
                    return;
                Action raise = request.Done(st, answer);
                request = null;
                state = DeviceState.DEV_STATE_SESSION;
                Changed();
                Raise(raise);
            }
        }

        // the pad's thread: raises the events in order, and reads the file again while a request waits
        private void Run()
        {
            while (true)
            {
                Action raise;
                lock (gate)
                {
                    if (events.Count == 0)
                        Poll();
                    if (events.Count == 0 && !disposed)
                        Monitor.Wait(gate, 100);
                    if (disposed)
                        return;
                    if (events.Count == 0)
                        continue;
                    raise = events.Dequeue();
                }
                try
                {
                    raise();
                }
                catch (InvalidOperationException)
                {
                    return;     // the window that took the events is gone
                }
            }
        }

        private void Poll()
        {
            if (request == null)
                return;
            if (request.Wants != null && File.Exists(DevicePath))
            {
                string[] actions = File.ReadAllLines(DevicePath).Select(l => l.Trim()).Where(l => Actions.Contains(l.Split(' ')[0])).ToArray();
                while (request != null && used < actions.Length)
                {
                    string[] w = actions[used++].Split(new[] { ' ' }, 2);
                    if (w[0] == "cancel")
                        End(IPADStatus.STATUS_CANCELLED, null);
                    else if (w[0] == request.Wants)
                        End(IPADStatus.STATUS_OK, w.Length > 1 ? w[1].Trim() : "");
                }
            }
            if (request != null && DateTime.Now >= request.Until)
                End(IPADStatus.STATUS_TIMEOUT, null);
        }

        // a swipe TRACK1|TRACK2|TRACK3|MP, read when each given track has its sentinels
        private Action CardDone(IPADStatus st, string line, bool financial)
        {
            CardRequestCompleteEventArgs e = new CardRequestCompleteEventArgs { OpStatus = st };
            if (st == IPADStatus.STATUS_OK)
            {
                string[] t = (line + "|||").Split('|');
                bool read = t.Take(3).Any(x => x != "") && t.Take(3).All(x => x == "" || (x[0] == '%' || x[0] == ';') && x.EndsWith("?"));
                e.CardStatus = read ? CardStatus.CARD_OK : CardStatus.CARD_BAD_READ;
                if (read)
                    e.card = Read(t, financial || t[0].StartsWith("%B") ? CardType.Financial
                        : Number(t[1], 1).StartsWith("636") ? CardType.AAMVA : CardType.Other);
            }
            return () => CardRequestCompleteEvent?.Invoke(this, e);
        }

        private CardData Read(string[] t, CardType type)
        {
            pan = t[1] != "" ? Number(t[1], 1) : Number(t[0], 2);
            string masked = new string(pan.Select((c, i) => i < 6 || i >= pan.Length - 4 ? c : '0').ToArray());
            Func<string, byte[]> shown = track => Encoding.ASCII.GetBytes(type == CardType.Financial && pan != "" ? track.Replace(pan, masked) : track);
            session |= 0x08;
            return new CardData
            {
                Track1 = shown(t[0]),
                Track2 = shown(t[1]),
                Track3 = shown(t[2]),
                EncTrack1 = Encrypt(Encoding.ASCII.GetBytes(t[0])),
                EncTrack2 = Encrypt(Encoding.ASCII.GetBytes(t[1])),
                EncTrack3 = Encrypt(Encoding.ASCII.GetBytes(t[2])),
                EncMP = Encrypt(Hex(t[3])),
                KSN = NextKsn(),
                CardType = type
            };
        }

        private static string Number(string track, int start)
        {
            return new string(track.Skip(start).TakeWhile(char.IsDigit).ToArray());
        }

        private static byte[] Hex(string s)
        {
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
        }

        // TripleDES, CBC with a zero IV and zero padding, under the pad's key
        private byte[] Encrypt(byte[] data)
        {
            if (data.Length == 0)
                return data;
            using (TripleDES des = TripleDES.Create())
            {
                // Every track and PIN block is encrypted under the one key from the settings,
                // whatever the KSN, while the IPAD derives a fresh DUKPT key for each KSN, so
                // these ciphertexts match no DUKPT host's decryption.
                des.Key = key;
                des.IV = new byte[8];
                des.Padding = PaddingMode.Zeros;
                return des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            }
        }

        // the KSN counts up by one for each card read and each PIN block
        private byte[] NextKsn()
        {
            byte[] now = (byte[])ksn.Clone();
            // The whole KSN counts up, with the carry running across every byte, unlike the IPAD's
            // DUKPT transaction counter, which is 21 bits and skips values with more than ten 1
            // bits.
            for (int i = ksn.Length - 1; i >= 0 && ++ksn[i] == 0; i--)
            {
            }
            return now;
        }
    }
}
