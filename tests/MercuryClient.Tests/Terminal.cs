using System;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using RegRead;
using Xunit;

// Main, the working directory and the registry are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mercury.Tests
{
    /// <summary>
    /// Plays the POS terminal: a fresh folder as the working directory (under Mono the code's
    /// C:\POS\ paths are file names in it), the settings in the registry, request records
    /// written at the record's offsets, and runs of Program.Main as the terminal starts the client.
    /// </summary>
    internal sealed class Terminal : IDisposable
    {
        public const string sKeyPath = @"Software\QualeFen\Credit Authorization\Mercury";
        private readonly string m_sOldFolder;

        public Terminal()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "mercury-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            m_sOldFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = sFolder;
            Settings("x1.localhost;b2.localhost", "595901", "MEMO42");
        }

        public void Dispose()
        {
            string sFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = m_sOldFolder;
            Directory.Delete(sFolder, true);
        }

        public static void Settings(string sServerIP, string sMerchantID, string sMemo)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sKeyPath))
            {
                key.SetValue("ServerIP", sServerIP);
                key.SetValue("MerchantID", sMerchantID);
                key.SetValue("Memo", sMemo);
            }
        }

        /// <summary>
        /// The test settings, read as Main reads them.
        /// </summary>
        public static CRegRead ReadSettings()
        {
            Settings("x1.localhost", "595901", "MEMO42");
            CRegRead regread = new CRegRead();
            regread.RegRead();
            return regread;
        }

        /// <summary>
        /// A keyed request record: account, expiry YYMM, amount, order number, operator, type.
        /// </summary>
        public static byte[] Record(char cType, string sAmount, string sOrderNumber)
        {
            byte[] rec = new byte[256];
            Put(rec, 30, "4111111111111111");
            Put(rec, 51, "2612");
            Put(rec, 97, sAmount);
            Put(rec, 115, sOrderNumber);
            Put(rec, 122, "OP7");
            rec[127] = (byte) cType;
            return rec;
        }

        /// <summary>
        /// The same record swiped: the card-use flag set and Track2 filled.
        /// </summary>
        public static byte[] Swiped(byte[] rec)
        {
            rec[25] = 1;
            Put(rec, 56, ";4111111111111111=26121010000000000000?");
            return rec;
        }

        public static void Put(byte[] rec, int nAt, string s)
        {
            Encoding.ASCII.GetBytes(s, 0, s.Length, rec, nAt);
        }

        public static string Get(byte[] rec, int nAt, int nLength)
        {
            return Encoding.ASCII.GetString(rec, nAt, nLength).TrimEnd('\0', ' ');
        }

        /// <summary>
        /// Writes the request record (none when null), runs Main with the record paths and the
        /// switches, and returns the response record, or null when none was written.
        /// </summary>
        public byte[] Run(byte[] request, params string[] switches)
        {
            File.Delete("Response.Out");
            if (request != null)
                File.WriteAllBytes("Request.In", request);
            string[] args = new string[2 + switches.Length];
            args[0] = "Request.In";
            args[1] = "Response.Out";
            switches.CopyTo(args, 2);
            Main(args);
            return File.Exists("Response.Out") ? File.ReadAllBytes("Response.Out") : null;
        }

        public static void Main(string[] args)
        {
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        public string Log
        {
            get { return File.Exists("C:\\POS\\MPS.log") ? File.ReadAllText("C:\\POS\\MPS.log") : ""; }
        }

        /// <summary>
        /// The stand-in's book for a host, or "" when it has none.
        /// </summary>
        public string Book(string sHost)
        {
            return File.Exists(sHost + ".book") ? File.ReadAllText(sHost + ".book") : "";
        }
    }
}
