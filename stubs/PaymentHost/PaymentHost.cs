// Stand-in for the GPAY payment host that talnero.GPAY talks to (normally reached through stunnel on
// AppConfig HOST:PORT, 127.0.0.1:30001) and for the Multipay reference lookup (127.0.0.1:30004).
// Wire format: 4 ASCII digits with the total length (the 4 included), then "|name=value|...|".
// State lives in memory: users, login sessions, transaction sessions, transactions, hotel stays.
//
// Rules of this stand-in:
// - Registration key exchange (getKey 2048/12, setKey 2048/11) ALWAYS refuses: the licence check of
//   SylaRix (funcionesPinpad.login) stays in force.
// - Users (usr_id / password; the client sends MD5 hex of the password): see Users below.
// - Every operation except login, key exchange, debit check and key init needs a live trn_ses_id
//   from login, else 453 "Sesión expirada.".
// - Declines: an amount whose cents are 51 is declined with 05 "RECHAZADA"; a card whose expiry
//   (trn_exp_date, YYMM) is before the current month is declined with 54 "TARJETA VENCIDA".
// - Debit cards: BINs listed in DebitBins (trn_pre_type 2); every other card is credit (1).
// - Replies carry the response message type: the request's trn_type_id + 1 in 4 digits (60 -> 0061,
//   0120 -> 0121), same subtype; a reprint (2048/1) answers with the stored transaction's response type.
// - A reversal (1024/3) rolls back the open session (trn_sess_id, or else the terminal's last
//   session that was never committed) and voids its transactions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PaymentHost
{
    public class PaymentHost
    {
        static readonly string[,] Users = {
            // usr_id, password, usr_cat_id (profile; hex mask 3FFFFFFF = every operation incl. manual capture)
            { "cajero", "1234", "3FFFFFFF" },
            { "supervisor", "1234", "1010" },
            { "basico", "1234", "1013" },
        };
        static readonly string[] DebitBins = { "557907", "491566" };

        class Trn
        {
            public int Id; public string Type, Subtype, Amount, Tip, Cashback, Auth, Card, Ref1, Cur, Qty, InputMode, Key, Date, Hour, Ter, Mer, Sess;
            public bool Void, Closed;
        }
        class Sesion { public string Id, Ter; public string Estado = "abierta"; }

        readonly object sync = new object();
        readonly Dictionary<string, string> loginSessions = new Dictionary<string, string>();
        readonly List<Sesion> sessions = new List<Sesion>();
        readonly List<Trn> trns = new List<Trn>();
        int nextId = 1000, nextSes = 1, nextSess = 1, nextAuth = 100000, batch = 1;
        readonly List<TcpListener> listeners = new List<TcpListener>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 30001;
            int multipay = args.Length > 1 ? int.Parse(args[1]) : 30004;
            new PaymentHost().Start(port, multipay);
            Console.WriteLine("PaymentHost (GPAY) en 127.0.0.1:" + port + ", Multipay en 127.0.0.1:" + multipay);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port, int multipayPort)
        {
            Listen(port, Handle);
            Listen(multipayPort, HandleMultipay);
        }

        public void Stop()
        {
            foreach (TcpListener l in listeners) l.Stop();
        }

        void Listen(int port, Func<Dictionary<string, string>, Dictionary<string, string>> handler)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch { return; }
                    new Thread(() => Serve(client, handler)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        // One connection may carry several messages (session open, transaction, commit).
        void Serve(TcpClient client, Func<Dictionary<string, string>, Dictionary<string, string>> handler)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] head = ReadBytes(stream, 4);
                        if (head == null) return;
                        byte[] body = ReadBytes(stream, int.Parse(Encoding.ASCII.GetString(head)) - 4);
                        if (body == null) return;
                        Dictionary<string, string> request = Decode(Encoding.ASCII.GetString(body));
                        Dictionary<string, string> reply;
                        lock (sync) reply = handler(request);
                        string text = "|" + string.Concat(reply.Select(kv => kv.Key + "=" + kv.Value + "|"));
                        byte[] bytes = Encoding.ASCII.GetBytes((text.Length + 4).ToString("D4") + text);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException) { }
            }
        }

        static byte[] ReadBytes(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int pos = 0;
            while (pos < count)
            {
                int n = stream.Read(buffer, pos, count - pos);
                if (n <= 0) return null;
                pos += n;
            }
            return buffer;
        }

        static Dictionary<string, string> Decode(string text)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string part in text.Split('|'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) fields[part.Substring(0, eq)] = part.Substring(eq + 1);
            }
            return fields;
        }

        static string Get(Dictionary<string, string> r, string name)
        {
            string v;
            return r.TryGetValue(name, out v) ? v : "";
        }

        static Dictionary<string, string> Answer(string code, string msg)
        {
            return new Dictionary<string, string> { { "trn_internal_respcode", code }, { "trn_msg_host", msg } };
        }

        Dictionary<string, string> Handle(Dictionary<string, string> r)
        {
            string type = Get(r, "trn_type_id").TrimStart('0'), sub = Get(r, "trn_subtype_id").TrimStart('0');
            if (sub == "") sub = "0";
            string op = type + "/" + sub;
            Dictionary<string, string> reply;
            if (op == "2048/12" || op == "2048/11")
                reply = Answer("403", "LLAVE DE REGISTRO NO AUTORIZADA");
            else if (op == "2048/256")
                reply = Login(r);
            else if (op == "2048/512")
                reply = DebitCheck(r);
            else if (op == "60/0" && Get(r, "trn_input_mode") == "9")
                reply = KeyInit(r);
            else if (!loginSessions.ContainsKey(Get(r, "trn_ses_id")))
                reply = Answer("453", "Sesión expirada.");
            else if (type == "1024")
                reply = SessionControl(r, sub);
            else if (op == "2048/1")
                reply = RePrint(r);
            else
                reply = Transaction(r, op);
            if (op != "2048/1")
            {
                reply["trn_type_id"] = Respuesta(Get(r, "trn_type_id"));
                reply["trn_subtype_id"] = Get(r, "trn_subtype_id");
            }
            return reply;
        }

        Dictionary<string, string> Login(Dictionary<string, string> r)
        {
            for (int i = 0; i < Users.GetLength(0); i++)
            {
                if (Users[i, 0] == Get(r, "usr_id") && Md5(Users[i, 1]).Equals(Get(r, "usr_password"), StringComparison.OrdinalIgnoreCase))
                {
                    string ses = (nextSes++).ToString();
                    loginSessions[ses] = Users[i, 0];
                    Dictionary<string, string> ok = Answer("-1", "APROBADA");
                    ok["trn_ses_id"] = ses;
                    ok["usr_cat_id"] = Users[i, 2];
                    ok["usr_process"] = "1";
                    ok["mer_legend1"] = "COMERCIO " + Get(r, "trn_internal_mer_id");
                    ok["mer_legend2"] = "SUCURSAL 1";
                    ok["mer_legend3"] = "MEXICO";
                    ok["mer_version_"] = "1";
                    ok["ter_id"] = Get(r, "trn_internal_ter_id");
                    ok["ter_enabled"] = "1";
                    ok["op_val_status"] = "0";
                    return ok;
                }
            }
            Dictionary<string, string> no = Answer("55", "USUARIO O CONTRASEÑA INCORRECTOS");
            no["op_val_status"] = "-1";
            no["op_error_msg"] = "55: Usuario o contraseña incorrectos";
            return no;
        }

        Dictionary<string, string> DebitCheck(Dictionary<string, string> r)
        {
            Dictionary<string, string> ok = Answer("-1", "APROBADA");
            ok["trn_pre_type"] = PreType(Get(r, "trn_card_number"));
            return ok;
        }

        Dictionary<string, string> KeyInit(Dictionary<string, string> r)
        {
            Dictionary<string, string> ok = Answer("-1", "APROBADA");
            byte[] key = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
            ok["trn_token_EX"] = "! EX00032 " + BitConverter.ToString(key).Replace("-", "");
            return ok;
        }

        Dictionary<string, string> SessionControl(Dictionary<string, string> r, string sub)
        {
            string ter = Get(r, "trn_internal_ter_id"), id = Get(r, "trn_sess_id");
            if (sub == "1")
            {
                Sesion s = new Sesion { Id = (nextSess++).ToString(), Ter = ter };
                sessions.Add(s);
                Dictionary<string, string> ok = Answer("-1", "APROBADA");
                ok["trn_sess_id"] = s.Id;
                return ok;
            }
            Sesion sesion = sessions.LastOrDefault(s => s.Estado == "abierta" && (id != "" && id != "0" ? s.Id == id : s.Ter == ter));
            Dictionary<string, string> reply = Answer("-1", "APROBADA");
            reply["trn_sess_id"] = sesion == null ? id : sesion.Id;
            if (sub == "2")
            {
                if (sesion != null) sesion.Estado = "cerrada";
            }
            else
            {
                reply["trn_WasClosedPreviousBlock"] = sesion == null ? "0" : "1";
                if (sesion != null)
                {
                    sesion.Estado = "reversada";
                    foreach (Trn t in trns.Where(t => t.Sess == sesion.Id)) t.Void = true;
                }
            }
            return reply;
        }

        Dictionary<string, string> RePrint(Dictionary<string, string> r)
        {
            Trn t = Get(r, "fmi_table") == "Transactions" ? Find(Get(r, "fmi_key")) : null;
            if (t == null)
            {
                Dictionary<string, string> no = Answer("25", "NO EXISTE LA TRANSACCION");
                no["trn_type_id"] = "2049";
                no["trn_subtype_id"] = "1";
                return no;
            }
            return Describe(t, Answer("-1", "APROBADA"));
        }

        Trn Find(string id)
        {
            return trns.FirstOrDefault(t => t.Id.ToString() == id);
        }

        Dictionary<string, string> Transaction(Dictionary<string, string> r, string op)
        {
            string amount = Get(r, "trn_amount"), key = Get(r, "trn_key"), card = Get(r, "trn_card_number");
            Trn orig = Find(Get(r, "trn_orig_id"));
            Trn stay = trns.LastOrDefault(t => t.Type == "28" && t.Subtype == "3" && t.Key == key && !t.Void && !t.Closed && key != "");
            switch (op)
            {
                case "40/0":
                    if (orig == null || orig.Void || (Get(r, "trn_auth_code") != "" && Get(r, "trn_auth_code") != orig.Auth))
                        return Answer("25", "NO EXISTE LA TRANSACCION ORIGINAL");
                    if (Dec(amount) > Dec(orig.Amount)) return Answer("13", "IMPORTE INVALIDO");
                    card = orig.Card;
                    break;
                case "120/0":
                    if (orig == null || orig.Void) return Answer("25", "NO EXISTE LA TRANSACCION ORIGINAL");
                    orig.Void = true;
                    amount = orig.Amount; card = orig.Card;
                    break;
                case "120/1":
                case "120/3":
                    if (orig == null || orig.Void) return Answer("25", "NO EXISTE LA TRANSACCION ORIGINAL");
                    if (op == "120/1") orig.Tip = Money(Get(r, "trn_tip_amount")); else orig.Amount = Money(amount);
                    return Describe(orig, Answer("-1", "APROBADA"));
                case "28/4":
                case "28/5":
                case "120/2":
                case "56/3":
                case "56/1":
                    if (stay == null) return Answer("25", "NO EXISTE CHECK IN PARA LA HABITACION " + key);
                    card = stay.Card;
                    if (op == "28/5") { stay.Key = Get(r, "trn_new_room"); return Describe(stay, Answer("-1", "APROBADA")); }
                    if (op == "120/2") { stay.Void = true; return Describe(stay, Answer("-1", "APROBADA")); }
                    if (op == "28/4") { stay.Amount = Money(Dec(stay.Amount) + Dec(amount)); return Describe(stay, Answer("-1", "APROBADA")); }
                    stay.Closed = true;
                    break;
                case "60/0": case "60/1": case "60/2": case "28/3":
                    break;
                default:
                    return Answer("12", "TRANSACCION INVALIDA");
            }
            if (Money(amount).EndsWith(".51")) return Answer("05", "RECHAZADA");
            string exp = Get(r, "trn_exp_date");
            if (exp.Length == 4 && string.Compare(exp, DateTime.Now.ToString("yyMM"), StringComparison.Ordinal) < 0) return Answer("54", "TARJETA VENCIDA");
            Trn trn = new Trn
            {
                Id = nextId++, Type = Get(r, "trn_type_id"), Subtype = Get(r, "trn_subtype_id"), Amount = Money(amount),
                Tip = Money(Get(r, "trn_tip_amount")), Cashback = Money(Get(r, "trn_cashback_amount")), Auth = (nextAuth++).ToString(),
                Card = card, Ref1 = Get(r, "trn_referencia_1"), Cur = Get(r, "trn_cur_id1") == "" ? "484" : Get(r, "trn_cur_id1"),
                Qty = Get(r, "trn_qty_pay") == "" ? "1" : Get(r, "trn_qty_pay"), InputMode = Get(r, "trn_input_mode"), Key = key,
                Date = DateTime.Now.ToString("dd/MM/yyyy"), Hour = DateTime.Now.ToString("HH:mm:ss"), Ter = Get(r, "trn_internal_ter_id"),
                Mer = Get(r, "trn_internal_mer_id"), Sess = Get(r, "trn_sess_id")
            };
            trns.Add(trn);
            return Describe(trn, Answer("-1", "APROBADA"));
        }

        Dictionary<string, string> Describe(Trn t, Dictionary<string, string> reply)
        {
            reply["trn_id"] = t.Id.ToString();
            reply["trn_auth_code"] = t.Auth;
            reply["trn_amount"] = t.Amount;
            reply["trn_tip_amount"] = t.Tip;
            reply["trn_cashback_amount"] = t.Cashback;
            reply["trn_host_date"] = t.Date;
            reply["trn_host_hour"] = t.Hour;
            reply["trn_aco_id"] = Mask(t.Card);
            reply["trn_pro_name"] = Product(t.Card);
            reply["trn_pro_id"] = Product(t.Card) == "AMEX" ? "3" : Product(t.Card) == "MASTERCARD" ? "2" : "1";
            reply["trn_input_mode"] = t.InputMode;
            reply["trn_qty_pay"] = t.Qty;
            reply["trn_cur_id1"] = t.Cur;
            reply["trn_pre_type"] = PreType(t.Card);
            reply["trn_internal_ter_id"] = t.Ter;
            reply["trn_external_mer_id"] = "E" + t.Mer;
            reply["trn_external_ter_id"] = "E" + t.Ter;
            reply["trn_bat_number_internal"] = batch.ToString();
            reply["trn_key"] = t.Key;
            reply["trn_type_id"] = Respuesta(t.Type);
            reply["trn_subtype_id"] = t.Subtype;
            if (t.Ref1 != "") reply["trn_referencia_1"] = t.Ref1;
            return reply;
        }

        // Multipay: trn_tipo_operacion=BuscarVentaPorReferencia looks up the sale with that reference.
        Dictionary<string, string> HandleMultipay(Dictionary<string, string> r)
        {
            if (Get(r, "trn_tipo_operacion") != "BuscarVentaPorReferencia") return Answer("12", "OPERACION INVALIDA");
            string referencia = Get(r, "trn_referencia_1");
            Trn t = trns.LastOrDefault(x => x.Type == "60" && !x.Void && referencia != "" && x.Ref1.Split(',')[0] == referencia);
            if (t == null) return Answer("25", "Venta con la referencia ingresada no existe");
            Dictionary<string, string> ok = Answer("-1", "APROBADA");
            ok["trn_orig_id"] = t.Id.ToString();
            return ok;
        }

        static string Respuesta(string type)
        {
            int t;
            return int.TryParse(type, out t) ? (t + 1).ToString("0000") : type;
        }

        static string PreType(string card)
        {
            return DebitBins.Any(b => card.StartsWith(b)) ? "2" : "1";
        }

        static string Product(string card)
        {
            return card.StartsWith("3") ? "AMEX" : card.StartsWith("5") ? "MASTERCARD" : "VISA";
        }

        static string Mask(string card)
        {
            return card.Length >= 10 ? card.Substring(0, 6) + new string('*', card.Length - 10) + card.Substring(card.Length - 4) : card;
        }

        static decimal Dec(string value)
        {
            decimal d;
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0m;
        }

        static string Money(string value) { return Money(Dec(value)); }
        static string Money(decimal value) { return value.ToString("0.00", CultureInfo.InvariantCulture); }

        static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
