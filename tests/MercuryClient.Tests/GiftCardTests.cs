/*
 * These tests run gift card records through Terminal and check the balances that DSICLientX keeps
 * for each card in the gift host's book. They then format GiftCardRequest and parse
 * GiftCardResponse directly, with no run. Gift builds a keyed record with order number 2001 and a
 * card number at 30. Transaction maps a type letter to one Format method, where a lower-case
 * letter is the void of its upper-case one.
 */
using System.IO;
using System.Xml.Linq;
using RegRead;
using TerminalRecord;
using Xunit;

namespace Mercury.Tests
{
    /// <summary>
    /// Gift card runs and the B / I test switches through Program.Main, then GiftCardRequest's
    /// rules.
    /// </summary>
    public class GiftCardTests
    {
        private static byte[] Gift(char cType, string sAmount)
        {
            byte[] rec = Terminal.Record(cType, sAmount, "2001");
            // DSICLientX keys the balance as "Balance." plus this card number, since the record
            // carries no Track2.
            Terminal.Put(rec, 30, "6050110000000001");
            return rec;
        }

        [Fact]
        public void AnIssueThenABalancePostTheBalanceAndTheRequestType()
        {
            using (Terminal t = new Terminal())
            {
                byte[] rsp = t.Run(Gift('I', "25.00"));
                Assert.Equal("Ap", Terminal.Get(rsp, 25, 2));
                // An Issue adds 25.00 to a card with no balance, so the balance at 210 reads
                // 25.00. Byte 127 echoes the request's type letter.
                Assert.Equal("25.00", Terminal.Get(rsp, 210, 8));
                Assert.Equal('I', (char) rsp[127]);

                // DSICLientX applies 0 for a Balance TranCode, so the balance stays at 25.00.
                rsp = t.Run(Gift('B', "0.00"));
                Assert.Equal("Ap", Terminal.Get(rsp, 25, 2));
                Assert.Equal("25.00", Terminal.Get(rsp, 210, 8));
                Assert.Equal('B', (char) rsp[127]);
            }
        }

        [Fact]
        public void ANoNSFSaleForMoreThanTheBalanceIsDeclinedAndLeavesIt()
        {
            using (Terminal t = new Terminal())
            {
                t.Run(Gift('I', "25.00"));
                // 40.00 is more than 25.00, so DSICLientX declines before it changes the balance.
                // It replies with Authorize 0.00 and Balance 25.00, which post at 220 and 210, and
                // the next balance run confirms that 25.00 is unchanged.
                byte[] rsp = t.Run(Gift('N', "40.00"));
                Assert.Equal("De", Terminal.Get(rsp, 25, 2));
                Assert.Equal("Insufficient balance", Terminal.Get(rsp, 27, 30));
                Assert.Equal("0.00", Terminal.Get(rsp, 220, 8));
                Assert.Equal("25.00", Terminal.Get(rsp, 210, 8));
                Assert.Equal("25.00", Terminal.Get(t.Run(Gift('B', "0.00")), 210, 8));
            }
        }

        [Fact]
        public void TheTestSwitchesIssueAndQueryAFixedCardWithoutARequestFile()
        {
            using (Terminal t = new Terminal())
            {
                // The "I" and "B" switches need no request file. The fixed card is issued 500.00,
                // and the balance run reads that amount back.
                byte[] rsp = t.Run(null, "I");
                Assert.Equal("Ap", Terminal.Get(rsp, 25, 2));
                Assert.Equal("500.00", Terminal.Get(rsp, 210, 8));
                Assert.Equal('I', (char) rsp[127]);

                rsp = t.Run(null, "B");
                Assert.Equal("500.00", Terminal.Get(rsp, 210, 8));
                Assert.Equal('B', (char) rsp[127]);
                Assert.False(File.Exists("Request.In"));
            }
        }

        [Fact]
        public void AGiftRunGoesToTheGiftHostNotTheCreditHost()
        {
            using (Terminal t = new Terminal())
            {
                t.Run(Gift('I', "25.00"));
                // The gift run books the balance under g1.localhost, and the credit host's book
                // stays empty.
                Assert.Contains("Balance.6050110000000001=25.00", t.Book("g1.localhost"));
                Assert.Equal("", t.Book("x1.localhost"));
            }
        }

        private static XElement Transaction(char cType, byte[] rec)
        {
            CRegRead regread = Terminal.ReadSettings();
            CTerminalRec tr = new CTerminalRec(rec);
            GiftCardRequest req = new GiftCardRequest();
            switch (cType)
            {
                case 'I': req.FormatIssue(tr, regread); break;
                case 'G': req.FormatReload(tr, regread); break;
                case 'O': req.FormatReturn(tr, regread); break;
                case 'B': req.FormatBalance(tr, regread); break;
                case 'N': req.FormatNoNSFSale(tr, regread); break;
                case 'i': req.FormatVoidIssue(tr, regread); break;
                case 'g': req.FormatVoidReload(tr, regread); break;
                case 'o': req.FormatVoidReturn(tr, regread); break;
                case 'n': req.FormatVoidSale(tr, regread); break;
            }
            return XDocument.Parse(req.sXMLRequest).Root.Element("Transaction");
        }

        [Theory]
        [InlineData('i', "VoidIssue", "R77", "A12345")]
        [InlineData('g', "VoidReload", "R77", "A12345")]
        [InlineData('o', "VoidReturn", "R77", "A12345")]
        [InlineData('n', "VoidSale", "R77", "A12345")]
        [InlineData('I', "Issue", "2001", "")]
        [InlineData('G', "Reload", "2001", "")]
        [InlineData('O', "Return", "2001", "")]
        [InlineData('B', "Balance", "2001", "")]
        [InlineData('N', "NoNSFSale", "2001", "")]
        public void VoidsSendTheRecordsRefNoAndAuthCodeAndOthersTheOrderNumber(char cType, string sTranCode,
            string sRefNo, string sAuthCode)
        {
            byte[] rec = Gift(cType, "5.00");
            Terminal.Put(rec, 250, "R77");
            Terminal.Put(rec, 106, "A12345");
            // Voids send the RefNo put at 250 and the AuthCode put at 106. The other types send
            // the order number 2001 as RefNo and an empty AuthCode. An absent AuthCode would cast
            // to null and fail against "", so every type writes TranInfo with an AuthCode element.
            XElement tx = Transaction(cType, rec);
            Assert.Equal(sTranCode, (string) tx.Element("TranCode"));
            // All nine types send the order number as InvoiceNo.
            Assert.Equal("2001", (string) tx.Element("InvoiceNo"));
            Assert.Equal(sRefNo, (string) tx.Element("RefNo"));
            Assert.Equal(sAuthCode, (string) tx.Element("TranInfo").Element("AuthCode"));
        }

        [Fact]
        public void ACompactReplyPostsItsBalanceAndAClearedResponseNoLongerDoes()
        {
            GiftCardResponse rsp = new GiftCardResponse();
            // This reply has no whitespace between elements and an empty Authorize, and its
            // Balance of 9.00 still posts at 210.
            rsp.sXMLResponse = "<RStream><CmdResponse><CmdStatus>Approved</CmdStatus></CmdResponse><TranResponse>"
                + "<Amount><Purchase>9.00</Purchase><Authorize/><Balance>9.00</Balance></Amount></TranResponse></RStream>";
            rsp.ParseXMLResponse();
            byte[] rec = new byte[256];
            rsp.PostResults(new CTerminalRec(rec));
            Assert.Equal("Ap", Terminal.Get(rec, 25, 2));
            Assert.Equal("9.00", Terminal.Get(rec, 210, 8));

            // After Clear, a reply with no TranResponse leaves 210 empty, so the earlier 9.00 is
            // not carried over.
            rsp.Clear();
            rsp.sXMLResponse = "<RStream><CmdResponse><CmdStatus>Declined</CmdStatus></CmdResponse></RStream>";
            rsp.ParseXMLResponse();
            rec = new byte[256];
            rsp.PostResults(new CTerminalRec(rec));
            Assert.Equal("De", Terminal.Get(rec, 25, 2));
            Assert.Equal("", Terminal.Get(rec, 210, 8));
        }

        [Fact]
        public void Track2IsSentWhenTheCardUseFlagIsSet()
        {
            // A swiped gift record sends Track2 only, and the card number that Gift put at 30 is
            // not sent as AcctNo.
            XElement account = Transaction('I', Terminal.Swiped(Gift('I', "5.00"))).Element("Account");
            Assert.Equal(";4111111111111111=26121010000000000000?", (string) account.Element("Track2"));
            Assert.Null(account.Element("AcctNo"));
        }
    }
}
