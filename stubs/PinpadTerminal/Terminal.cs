// Stand-in for the card terminal (the pinpad's payment application) that 017 Pinpad.Pinpad
// (serial) and 013 PclPinpad (PCL over 012 / 016) drive. It answers their commands from its own
// state: the card it is given to present, the keys loaded by key init / update, the BIN table,
// the contactless flag, the text, vouchers and tickets printed, its version and a firmware
// image. Command and token layouts are the ones the drivers build and parse; the links
// (SerialLink, PclLink) only carry frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PinpadTerminal
{
    /// <summary>The card held to the terminal.</summary>
    public class Card
    {
        public string Pan = "4111111111111111";
        /// <summary>YYMM, as on track 2.</summary>
        public string Expiry = "2812";
        public string Name = "PRUEBA/TARJETA";
        /// <summary>"chip", "swipe" or "contactless".</summary>
        public string Mode = "chip";
        public string AppLabel = "VISA CREDITO";
        public string PreferredName = "VISA";
        public string Aid = "A0000000031010";
        public string AppVersion = "0096";
        /// <summary>Financial institution id, read from CZ on contactless reads.</summary>
        public string Fii = "12345678";
        /// <summary>Cardholder verification by electronic signature (B3 "03" / "02").</summary>
        public bool ElectronicSignature = true;

        public string Track2 { get { return Pan + "=" + Expiry + "201" + "0000000000000000000000".Substring(0, Math.Max(0, 37 - Pan.Length - 8)); } }
    }

    public class Terminal
    {
        public Card Card = new Card();
        public string Version = "IGI0200010";
        public bool Contactless = true;
        /// <summary>Working and session keys from key init (CA1), key loaded by update (CA2).</summary>
        public string WorkingKey = "";
        public string SessionKey = "";
        public string LoadedKey = "";
        public string BinTable = "";
        public readonly List<string> Requests = new List<string>();
        public readonly List<string> Printed = new List<string>();
        public readonly List<string> Vouchers = new List<string>();
        public readonly List<string> Tickets = new List<string>();
        /// <summary>Last card read: transaction, amount, cashback (cents), currency.</summary>
        public string Transaction = "", Amount = "", Cashback = "", Currency = "";
        public string Arqc = "", Tc = "", B5 = "", B6 = "";
        /// <summary>Host answer of the last completion ("0" approved) and the card's decision code.</summary>
        public string HostAnswer = "", CardDecision = "";
        public int Counter;
        readonly MemoryStream firmware = new MemoryStream();
        public byte[] Firmware = new byte[0];
        public int FirmwarePackets;
        public byte[] LastFirmwarePacket = new byte[0];

        /// <summary>Answers one request payload (no STX / ETX / LRC) with the reply payload.</summary>
        public string Handle(string request)
        {
            lock (this)
            {
                Requests.Add(request);
                if (request.StartsWith("CC0")) return "CC0" + (BinTable.Length > 0 ? "00" + request.Substring(3, Math.Min(3, request.Length - 3)) + BinTable : "01");
                if (request.StartsWith("CC1")) return ReadCard("CC1", request);
                if (request.StartsWith("CE1")) return ReadCard("CE1", request);
                if (request.StartsWith("CC4")) return Complete("CC4", request.Substring(3));
                if (request.StartsWith("CE4")) return Complete("CE4", request.Substring(3));
                if (request.StartsWith("CE6")) return "CE600" + Token("C0", "0000" + "00000000001");
                if (request.StartsWith("CA0")) return ContactlessFlag(request.Substring(3));
                if (request.StartsWith("CA1")) return KeyInit();
                if (request.StartsWith("CA2")) return KeyUpdate(request.Substring(3));
                if (request.StartsWith("CA5")) return BinUpdate(request.Substring(3));
                if (request.StartsWith("CA8")) return "CA800" + Version;
                if (request.StartsWith("PRN")) return Print(request.Substring(3));
                if (request.StartsWith("U01")) return Voucher(request.Substring(3));
                return request.Length >= 3 ? request.Substring(0, 3) + "99" : "99";
            }
        }

        /// <summary>A ticket sent to the ticket port: "len|REQUEST:MSH|TIMEOUT:nnn|TXT_TCKT:text".</summary>
        public string HandleTicket(string message)
        {
            lock (this)
            {
                Requests.Add(message);
                int bar = message.IndexOf('|');
                int declared;
                string body = bar > 0 ? message.Substring(bar + 1) : message;
                if (bar <= 0 || !int.TryParse(message.Substring(0, bar), out declared) || declared != body.Length + 1)
                    return "RESULT:01";
                int text = body.IndexOf("TXT_TCKT:", StringComparison.Ordinal);
                if (!body.StartsWith("REQUEST:MSH|") || text < 0)
                    return "RESULT:02";
                Tickets.Add(body.Substring(text + 9));
                return "RESULT:00";
            }
        }

        /// <summary>One firmware packet (CA9 + 2-byte length + data); a 0-length packet ends the image.</summary>
        public string FirmwarePacket(byte[] data)
        {
            lock (this)
            {
                FirmwarePackets++;
                LastFirmwarePacket = data;
                if (data.Length == 0)
                {
                    Firmware = firmware.ToArray();
                    firmware.SetLength(0);
                }
                else
                {
                    firmware.Write(data, 0, data.Length);
                }
                return "CA900";
            }
        }

        /// <summary>"! " + tag + 5-digit length + " " + value, the layout getToken reads.</summary>
        static string Token(string tag, string value)
        {
            return "! " + tag + value.Length.ToString("00000") + " " + value;
        }

        static string Fit(string s, int length)
        {
            s = s ?? "";
            return s.Length >= length ? s.Substring(0, length) : s.PadRight(length);
        }

        static string Hex(params string[] parts)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.ASCII.GetBytes(string.Join("|", parts)));
                return BitConverter.ToString(h).Replace("-", "");
            }
        }

        string ReadCard(string command, string request)
        {
            // header(6) date(12) transaction(2) amount(12) cashback(12) "0" currency(3) flags
            if (request.Length < 47)
                return command + "30";
            if (Card == null)
                return command + "10";
            Transaction = request.Substring(18, 2);
            Amount = request.Substring(20, 12);
            Cashback = request.Substring(32, 12);
            Currency = request.Substring(45, 3);
            Counter++;

            string mode = Card.Mode;
            if (mode == "contactless" && !Contactless)
                mode = "chip";
            string entry = mode == "chip" ? "051" : mode == "contactless" ? "071" : "901";
            bool emv = mode != "swipe";
            Arqc = "";

            StringBuilder reply = new StringBuilder(command + "00");
            // Q8: counter, filler, entry mode in the last three characters.
            reply.Append(Token("Q8", Counter.ToString("000000") + "00000000000" + entry));
            // Q9 value (offsets of the token, header included): label 9, preferred name 25, TSI 41,
            // track-2 length 75, track 2 at 78, track-1 name 139, cardholder name 217.
            string track2 = Card.Track2;
            string q9 = Fit(Card.AppLabel, 16) + Fit(Card.PreferredName, 16) + (emv ? "E800" : "0000")
                + new string('0', 30) + track2.Length.ToString("000") + Fit(track2, 37)
                + new string(' ', 24) + Fit(Card.Name, 28) + new string(' ', 50) + Fit(Card.Name, 27) + new string(' ', 6);
            reply.Append(Token("Q9", q9));
            if (emv)
            {
                Arqc = Hex("ARQC", Card.Pan, Amount, Currency, Counter.ToString()).Substring(0, 16);
                // B2: TVR at 19, ARQC at 29.
                reply.Append(Token("B2", "80" + Counter.ToString("X4") + "0000" + "0000000000" + Arqc + new string('0', 120)));
                // B3: application version at 43, CVM "03" at 49 and "02" at 51, AID at 57.
                reply.Append(Token("B3", new string('0', 34) + Fit(Card.AppVersion, 4) + "00"
                    + (Card.ElectronicSignature ? "0302" : "1F00") + "0000" + Fit(Card.Aid, 14) + new string('0', 19)));
                reply.Append(Token("B4", Currency + Amount + "00000"));
            }
            string key = LoadedKey.Length > 0 ? LoadedKey : WorkingKey;
            if (key.Length > 0)
                reply.Append(Token("ES", Hex("ES", key, track2) + Hex("ES2", key, track2).Substring(0, 30)));
            // EZ (capX encryption data, read on every capX read by 018): 2-digit read counter at
            // value offset 27 (token offset 36), where capXCheckConsecutivo puts its own.
            reply.Append(Token("EZ", Hex("EZ", key, track2).Substring(0, 27) + (Counter % 100).ToString("00") + "0000000000"));
            if (mode == "contactless")
                reply.Append(Token("CZ", "0000" + Fit(Card.Fii, 8) + new string('0', 17)));
            return reply.ToString();
        }

        string Complete(string command, string data)
        {
            // "CC4" + host answer + B5 + B6 (CE4 separates fields with '!').
            HostAnswer = data.Length > 0 ? data.Substring(0, 1) : "";
            string rest = data.Length > 1 ? data.Substring(1) : "";
            int b6 = rest.IndexOf("! B6", StringComparison.Ordinal);
            B5 = b6 >= 0 ? rest.Substring(0, b6) : rest;
            B6 = b6 >= 0 ? rest.Substring(b6) : "";
            if (Arqc.Length == 0)
                return command + "01";
            // The card approves only what the host approved: TC, else AAC.
            CardDecision = HostAnswer == "0" ? "001" : "000";
            Tc = Hex(CardDecision == "001" ? "TC" : "AAC", Arqc, B5).Substring(0, 16);
            return command + "00" + CardDecision + Tc;
        }

        string ContactlessFlag(string flag)
        {
            // The drivers send "0" to switch contactless on and "1" to switch it off.
            if (flag == "0") Contactless = true;
            else if (flag == "1") Contactless = false;
            else return "CA001";
            return "CA000";
        }

        string KeyInit()
        {
            WorkingKey = Hex("EW", Counter.ToString(), DateTime.UtcNow.Ticks.ToString()).Substring(0, 32);
            SessionKey = Hex("ES", WorkingKey) + Hex("ES2", WorkingKey).Substring(0, 24);
            return "CA100" + Token("EW", WorkingKey) + Token("ES", SessionKey);
        }

        string KeyUpdate(string ex)
        {
            if (ex.Length == 0)
                return "CA201";
            LoadedKey = ex;
            return "CA200";
        }

        string BinUpdate(string et)
        {
            if (et.Length == 0)
                return "CA599";
            BinTable = et;
            return "CA500" + et.Length.ToString("00000");
        }

        string Print(string text)
        {
            // Lines "@lsb text" or "@lsb|text" (format directive, then the text), '\n'-separated.
            foreach (string line in text.Split('\n'))
            {
                if (line.Length == 0) continue;
                int sep = line.StartsWith("@") ? line.IndexOfAny(new[] { ' ', '|' }) : -1;
                Printed.Add(sep >= 0 ? line.Substring(sep + 1) : line);
            }
            return "PRN00";
        }

        string Voucher(string data)
        {
            // "U01" + "01" + fields (number(2) length(2) text) prints a voucher; "U0101" alone
            // feeds and cuts the paper.
            string fields = data.Length >= 2 ? data.Substring(2) : "";
            if (fields.Length == 0)
                return "U0100";
            List<string> lines = new List<string>();
            int i = 0;
            while (i + 4 <= fields.Length)
            {
                int length;
                if (!int.TryParse(fields.Substring(i + 2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out length) || i + 4 + length > fields.Length)
                {
                    // A field whose length does not fit: the rest prints as it came.
                    lines.Add(fields.Substring(i));
                    break;
                }
                lines.Add(fields.Substring(i + 4, length));
                i += 4 + length;
            }
            Vouchers.Add(string.Join("\n", lines));
            return "U0100";
        }
    }
}
