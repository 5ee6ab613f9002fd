/*
 * These tests read three things: the response record that t.Run returns, the text in t.Log, and
 * the book that DSICLientX writes for each host, which t.Book reads by host name. DSICLientX names
 * that book after the first host and keeps purchase and return counts and amounts in it. Two tests
 * work outside a normal run. One calls Terminal.Main with bad arguments or an unreadable request
 * file. The other deletes the settings key and reads it back through CRegRead.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using RegRead;
using Xunit;

namespace Mercury.Tests
{
    /// <summary>
    /// Credit runs, settings, the log and Main's own checks, each through Program.Main.
    /// </summary>
    public class CreditRunTests
    {
        [Fact]
        public void KeyedSaleAndSwipedReturnAreApprovedIntoTheRecordAndCounted()
        {
            using (Terminal t = new Terminal())
            {
                byte[] rsp = t.Run(Terminal.Record('S', "12.50", "1001"));
                // DSICLientX approves every credit request and draws its auth codes from a counter
                // formatted as six digits with leading zeros.
                Assert.Equal("Ap", Terminal.Get(rsp, 25, 2));
                Assert.Equal("Approved", Terminal.Get(rsp, 27, 30));
                Assert.Matches("^[0-9]{6}$", Terminal.Get(rsp, 57, 6));
                // The request carries no Authorize, so DSICLientX copies Purchase into Authorize,
                // and 220 and 230 both hold 12.50.
                Assert.Equal("12.50", Terminal.Get(rsp, 220, 8));
                Assert.Equal("12.50", Terminal.Get(rsp, 230, 8));
                Assert.Equal("1001", Terminal.Get(rsp, 240, 6));

                rsp = t.Run(Terminal.Swiped(Terminal.Record('R', "5.00", "1002")));
                Assert.Equal("Ap", Terminal.Get(rsp, 25, 2));
                Assert.Equal("5.00", Terminal.Get(rsp, 230, 8));
                // The book for x1.localhost shows the sale posted as a purchase and the return
                // posted as a return.
                string sBook = t.Book("x1.localhost");
                Assert.Contains("CreditPurchaseCount=1", sBook);
                Assert.Contains("CreditPurchaseAmount=12.50", sBook);
                Assert.Contains("CreditReturnCount=1", sBook);
                Assert.Contains("CreditReturnAmount=5.00", sBook);
            }
        }

        [Theory]
        [InlineData('R', "Return")]
        [InlineData(' ', "PreAuth")]
        [InlineData('F', "PreAuthCapture")]
        [InlineData('A', "Adjust")]
        [InlineData('V', "VoidSale")]
        [InlineData('r', "VoidSale")]
        [InlineData('P', "VoiceAuth")]
        [InlineData('X', "Balance")]
        public void TheAuthorizationTypeChoosesTheTranCode(char cType, string sTranCode)
        {
            using (Terminal t = new Terminal())
            {
                // DSICLientX approves any credit TranCode, so only the log shows which code the
                // type letter chose. A space selects PreAuth.
                byte[] rsp = t.Run(Terminal.Record(cType, "12.50", "1001"));
                Assert.Contains("<TranType>Credit</TranType>", t.Log);
                Assert.Contains("<TranCode>" + sTranCode + "</TranCode>", t.Log);
                Assert.Equal("Ap", Terminal.Get(rsp, 25, 2));
            }
        }

        [Fact]
        public void AnUnknownTypeSendsNoRequestAndRecordsTheErrorReply()
        {
            using (Terminal t = new Terminal())
            {
                // 'Z' maps to no TranCode, so no TStream is built. DSICLientX rejects the empty
                // request and returns before it loads or saves its book, which leaves t.Book at
                // "".
                byte[] rsp = t.Run(Terminal.Record('Z', "12.50", "1001"));
                Assert.Equal("Er", Terminal.Get(rsp, 25, 2));
                Assert.Equal("Request is not a TStream", Terminal.Get(rsp, 27, 30));
                Assert.DoesNotContain("<TStream>", t.Log);
                Assert.Equal("", t.Book("x1.localhost"));
            }
        }

        [Fact]
        public void FewerThanTwoArgumentsOrAMissingOrUnreadableRequestFileWriteNothing()
        {
            using (Terminal t = new Terminal())
            {
                File.WriteAllBytes("Request.In", Terminal.Record('S', "12.50", "1001"));
                // A single argument is too few, so Main writes no Response.Out.
                Terminal.Main(new string[] { "Request.In" });
                Assert.False(File.Exists("Response.Out"));

                // Access denied, even for root, while the file is immutable.
                Chattr("+i");
                // The finally clears the flag even if Main throws, so that the file can be deleted
                // below.
                try { Terminal.Main(new string[] { "Request.In", "Response.Out" }); }
                finally { Chattr("-i"); }
                Assert.False(File.Exists("Response.Out"));
                File.Delete("Request.In");

                // A run with no record returns null and neither logs nor books anything.
                Assert.Null(t.Run(null));
                Assert.Equal("", t.Log);
                Assert.Equal("", t.Book("x1.localhost"));
            }
        }

        private static void Chattr(string sFlag)
        {
            // WaitForExit makes sure the flag is set or cleared before Main touches the file.
            Process.Start(new ProcessStartInfo("chattr", sFlag + " Request.In") { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void TheRegistrySettingsReachTheRequestAndTheHost()
        {
            using (Terminal t = new Terminal())
            {
                // The host given here names the book, so the sale is booked under
                // x1.test.localhost.
                Terminal.Settings("x1.test.localhost", "777001", "MEMO9");
                t.Run(Terminal.Record('S', "12.50", "1001"));
                Assert.Contains("<MerchantID>777001</MerchantID>", t.Log);
                Assert.Contains("<Memo>MEMO9</Memo>", t.Log);
                Assert.Contains("CreditPurchaseCount=1", t.Book("x1.test.localhost"));
            }
        }

        [Fact]
        public void AbsentSettingsAreCreatedAndReadAsTheDefaults()
        {
            // The key is deleted with throwOnMissing set to false, so an absent key is not an
            // error. RegRead then recreates the key and reads the default values.
            Registry.LocalMachine.DeleteSubKeyTree(Terminal.sKeyPath, false);
            CRegRead regread = new CRegRead();
            regread.RegRead();
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(Terminal.sKeyPath));
            Assert.Equal("YOUR_MERCHANT_ID", regread.GetMerchantID());
            Assert.Equal("YOUR_MEMO_PASSWORD", regread.GetMemo());
        }

        [Fact]
        public void TheLogMasksAccountAndTrackData()
        {
            using (Terminal t = new Terminal())
            {
                // In the masked log, AcctNo keeps only its last four digits behind twelve X's, and
                // the whole 39-character Track2 becomes X's.
                t.Run(Terminal.Record('S', "12.50", "1001"), "-LOG");
                t.Run(Terminal.Swiped(Terminal.Record('S', "12.50", "1002")));
                Assert.Contains("<AcctNo>XXXXXXXXXXXX1111</AcctNo>", t.Log);
                Assert.Contains("<Track2>" + new string('X', 39) + "</Track2>", t.Log);
                Assert.DoesNotContain("4111111111111111", t.Log);
            }
        }
    }
}
