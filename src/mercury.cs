/*
 * Builds credit-transaction XML requests from a fixed-layout terminal record and merchant settings
 * read from the registry. A caller runs CRegRead.RegRead to load the server, merchant ID and memo,
 * then calls a ccRequest Format method with a CTerminalRec. Each Format method clears the request,
 * copies the fields it needs out of the record, sets the TranCode and calls FormatXML, which
 * leaves the XML text in sXMLRequest. CTerminalRec reads and writes ASCII fields at fixed byte
 * offsets in one byte buffer, and its request and response accessors share overlapping offsets. A
 * ccRequest instance holds the state of one request at a time.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;

using TerminalRecord;
using RegRead;

namespace Mercury
{
	/// <summary>
	/// Holds one credit request as strings. A null field means "not set" and makes FormatXML leave
	/// the matching optional element out.
	/// </summary>
	class ccRequest
	{
		/// <summary>
		/// Output of FormatXML, the indented TStream document as text; Clear resets it to null.
		/// </summary>
		private string m_sXMLRequest; 
		private string m_sBankApprovalCode; 
		private string m_sBillPostalCode;  
		private string m_sAuthorizeTotal; 
		private string m_sChargeTotal; 
		private string m_sGratuity; 
		private string m_sRefNo;
		private string m_sChargeType; 
		private string m_sPartialAuth; 
		private string m_sCreditCardNumber; 
		private string m_sCreditCardVerificationNumber; 
		/// <summary>
		/// Month and year are each two characters cut from the record's expiration field, and
		/// FormatXML writes them month first as ExpDate.
		/// </summary>
		private string m_sExpireMonth; 
		private string m_sExpireYear; 
		private string m_sOrderID; 
		private string m_sOperatorID; 
		/// <summary>
		/// Source of the RefNo element in the XML; each Format method decides whether it holds the
		/// order number or the record's reference number.
		/// </summary>
		private string m_sReferenceID; 
		/// <summary>
		/// When non-null, FormatXML sends Track2 in place of AcctNo and ExpDate.
		/// </summary>
		private string m_sTrack2; 
		private string m_sTransactionConditionCode; 
		private string m_sAuthorizationCode; 
		private string m_sMerchantID; 
		private string m_sMemo; 
		private string m_sAcqRefData;
		private string m_sProcessData;

		public string sXMLRequest {
			get { return m_sXMLRequest; }
			set { m_sXMLRequest = value; }
		}

		public string sBankApprovalCode { 
			get { return m_sBankApprovalCode; }
			set { m_sBankApprovalCode = value; }
		}

		public string sBillPostalCode {
			get { return m_sBillPostalCode; }
			set { m_sBillPostalCode = value; }
		}

		public string sAuthorizeTotal {
			get { return m_sAuthorizeTotal; }
			set { m_sAuthorizeTotal = value; }
		}

		public string sChargeTotal {
			get { return m_sChargeTotal; }
			set { m_sChargeTotal = value; }
		}

		public string sGratuity {
			get { return m_sGratuity; }
			set { m_sGratuity = value; }
		}

		public string sRefNo {
			get { return m_sRefNo; }
			set { m_sRefNo = value; }
		}

		public string sChargeType {
			get { return m_sChargeType; }
			set { m_sChargeType = value; }
		}

		public string sPartialAuth {
			get { return m_sPartialAuth; }
			set { m_sPartialAuth = value; }
		}

		public string sCreditCardNumber {
			get { return m_sCreditCardNumber; }
			set { m_sCreditCardNumber = value; }
		}

		public string sCreditCardVerificationNumber {
			get { return m_sCreditCardVerificationNumber; }
			set { m_sCreditCardVerificationNumber = value; }
		}

		public string sExpireMonth {
			get { return m_sExpireMonth; }
			set { m_sExpireMonth = value; }
		}

		public string sExpireYear {
			get { return m_sExpireYear; }
			set { m_sExpireYear = value; }
		}

		public string sOrderID {
			get { return m_sOrderID; }
			set { m_sOrderID = value; }
		}

		public string sOperatorID {
			get { return m_sOperatorID; }
			set { m_sOperatorID = value; }
		}

		public string sReferenceID {
			get { return m_sReferenceID; }
			set { m_sReferenceID = value; }
		}

		public string sTrack2 {
			get { return m_sTrack2; }
			set { m_sTrack2 = value; }
		}

		public string sTransactionConditionCode {
			get { return m_sTransactionConditionCode; }
			set { m_sTransactionConditionCode = value; }
		}

		public string sAuthorizationCode {
			get { return m_sAuthorizationCode; }
			set { m_sAuthorizationCode = value; }
		}

		public string sMerchantID {
			get { return m_sMerchantID; }
			set { m_sMerchantID = value; }
		}

		public string sMemo {
			get { return m_sMemo; }
			set { m_sMemo = value; }
		}

		public string sAcqRefData {
			get { return m_sAcqRefData; }
			set { m_sAcqRefData = value; }
		}

		public string sProcessData {
			get { return m_sProcessData; }
			set { m_sProcessData = value; }
		}

		/// <summary>
		/// Resets every field, the built XML included, to null so values from an earlier request do
		/// not carry into the next one. Each Format method calls it first, and FormatXML relies on
		/// those nulls to omit optional elements.
		/// </summary>
		public void Clear() {
			m_sXMLRequest = 
			m_sBankApprovalCode = 
			m_sBillPostalCode =  
			m_sAuthorizeTotal = 
			m_sChargeTotal = 
			m_sGratuity = 
			m_sRefNo =
			m_sChargeType =
			m_sPartialAuth = 
			m_sCreditCardNumber =
			m_sCreditCardVerificationNumber =
			m_sExpireMonth = 
			m_sExpireYear = 
			m_sOrderID = 
			m_sOperatorID = 
			m_sReferenceID =
			m_sTrack2 = 
			m_sTransactionConditionCode = 
			m_sAuthorizationCode =
			m_sMerchantID =
			m_sMemo = 
			m_sAcqRefData =
			m_sProcessData =
			null; 
		}



		/// <summary>
		/// Writes TStream/Transaction in a fixed order: Memo, MerchantID, optional OperatorID,
		/// TranType Credit, TranCode, PartialAuth, InvoiceNo, RefNo, then Account, Amount and
		/// optional AVS and TranInfo. Trim is called on the order ID, reference ID and charge total
		/// with no null check, so those three must be set before calling.
		/// </summary>
		public void FormatXML(){

			System.Text.StringBuilder    sb = new System.Text.StringBuilder();
			System.Xml.XmlWriterSettings wrs = new System.Xml.XmlWriterSettings();
			wrs.Indent = true;

			// Disposing the writer at the end of the using block flushes its output into sb, so sb
			// is read only after the block closes.
			using (XmlWriter writer = XmlWriter.Create(sb, wrs)) {
				writer.WriteStartElement("TStream"); //TStream start

				writer.WriteStartElement("Transaction"); //Transaction start

				writer.WriteElementString("Memo", m_sMemo);
				writer.WriteElementString("MerchantID", m_sMerchantID);
				if(m_sOperatorID != null){
					writer.WriteElementString("OperatorID", m_sOperatorID.Trim());
				}
				writer.WriteElementString("TranType", "Credit");
				writer.WriteElementString("TranCode", m_sChargeType);
				// Of the Format methods, only FormatCapture sets this.
				if(sPartialAuth != null){
					writer.WriteElementString("PartialAuth", sPartialAuth);
				}							
				writer.WriteElementString("InvoiceNo", m_sOrderID.Trim());
				writer.WriteElementString("RefNo", m_sReferenceID.Trim());
				//if it is preauth is must be set to allow
				if(sChargeType == "PreAuth"){
					writer.WriteElementString("PartialAuth","Allow");
				}

				writer.WriteStartElement("Account"); //Account start

				// A non-null Track2 suppresses the keyed account number and expiration date.
				if(m_sTrack2 != null){
					writer.WriteElementString("Track2", m_sTrack2);
				}
				else{
					writer.WriteElementString("AcctNo", m_sCreditCardNumber);
					// Example: a record expiration of 2612 gives month 12 and year 26, so ExpDate
					// is 1226.
					writer.WriteElementString("ExpDate", m_sExpireMonth + m_sExpireYear);
				}

				writer.WriteEndElement(); //Account end


				writer.WriteStartElement("Amount"); //Amount start

				// Purchase is always written. Authorize and Gratuity are written only when set, so
				// FormatReversal, which nulls the gratuity, sends no Gratuity element.
				writer.WriteElementString("Purchase", m_sChargeTotal.Trim());
				if(m_sAuthorizeTotal != null){
					writer.WriteElementString("Authorize", m_sAuthorizeTotal.Trim());
				}
				if(m_sGratuity != null){
					writer.WriteElementString("Gratuity", m_sGratuity.Trim());
				}

				writer.WriteEndElement(); //Amount End
				// Record getters return empty strings, not null, so every Format method that
				// copies the zip code emits AVS even for a blank zip. FormatCapture copies neither
				// zip nor CVV and so gets no AVS block.
				if(m_sBillPostalCode != null || m_sCreditCardVerificationNumber != null){
					writer.WriteStartElement("AVS"); //AVS Start

					if(m_sBillPostalCode != null){
						writer.WriteElementString("Zip", m_sBillPostalCode);
					}
					if(m_sCreditCardVerificationNumber != null){
						writer.WriteElementString("CVVData", m_sCreditCardVerificationNumber);
					}

					writer.WriteEndElement(); //AVS End
				}
				// ProcessData is written only inside this block, so it appears only with an auth
				// code or AcqRefData. Sale, Return and PreAuth set neither of these and send no
				// TranInfo.
				if(m_sAcqRefData != null || m_sAuthorizationCode != null){
					writer.WriteStartElement("TranInfo"); //TranInfo start

					if(m_sAuthorizationCode != null){
						writer.WriteElementString("AuthCode", m_sAuthorizationCode);
					}
					if(m_sAcqRefData != null){
						writer.WriteElementString("AcqRefData", sAcqRefData);
					}
					if(m_sProcessData != null){
						writer.WriteElementString("ProcessData", sProcessData);
					}

					writer.WriteEndElement(); //Tranfinfo end
				}

				writer.WriteEndElement(); //Transaction end

				writer.WriteEndElement(); //TSream end
			}

			// Replaces any earlier request text.
			m_sXMLRequest = sb.ToString();
		}

		/// <summary>
		/// Builds an Adjust request. Keyed cards use the account number and expiration, and swiped
		/// cards use Track2. The XML RefNo is the record's reference number rather than the order
		/// number, and a blank gratuity is sent as 0.00. Returns true whenever it completes;
		/// exceptions from the record accessors or Substring propagate to the caller.
		/// </summary>
		public bool FormatAdjust(CTerminalRec tr, CRegRead regread){

			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount();
			sChargeType = "Adjust";

			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				// The expiration is stored year first: characters 2-3 are the month and 0-1 the
				// year. A field shorter than four characters makes Substring throw.
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}

			sOperatorID = tr.Req_GetOperatorID();

			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			// Overwrites the order number assigned just above, so the XML RefNo carries the
			// record's reference number.
			sReferenceID = sRefNo;
			sAuthorizationCode = tr.Req_GetAuthorizationCode();

			sGratuity = tr.Req_Gratuity();
			sGratuity = sGratuity.Trim();
			// Example: a gratuity field of spaces reads as empty and is sent as 0.00.
			if(sGratuity == "") sGratuity = "0.00";

			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a VoiceAuth request. It keeps the order number as RefNo and fills AcqRefData from
		/// the response image area at offset 79, so that area must already hold the earlier
		/// authorization's data.
		/// </summary>
		public bool FormatVoiceAuth(CTerminalRec tr, CRegRead regread){

			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount();
			sChargeType = "VoiceAuth";

			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}
			
			sOperatorID = tr.Req_GetOperatorID();

			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sAcqRefData = tr.Rsp_GetAuthResponseImage();

			sGratuity = tr.Req_Gratuity();
			sGratuity = sGratuity.Trim();
			if(sGratuity == "") sGratuity = "0.00";

			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a request with TranCode Balance, filled as in FormatVoiceAuth except that the XML
		/// RefNo is the record's reference number.
		/// </summary>
		public bool FormatQuery(CTerminalRec tr, CRegRead regread){
			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount();
			sChargeType = "Balance";

			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}
			
			sOperatorID = tr.Req_GetOperatorID();

			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sReferenceID = sRefNo;
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sAcqRefData = tr.Rsp_GetAuthResponseImage();

			sGratuity = tr.Req_Gratuity();
			sGratuity = sGratuity.Trim();
			if(sGratuity == "") sGratuity = "0.00";

			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a Sale request with no gratuity, auth code or AcqRefData, so Amount holds only
		/// Purchase and no TranInfo is written. The order number serves as both InvoiceNo and
		/// RefNo.
		/// </summary>
		public bool FormatSale(CTerminalRec tr, CRegRead regread){

			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount();
			sChargeType = "Sale";

			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}
			
			sOperatorID = tr.Req_GetOperatorID();

			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sRefNo = sReferenceID;

			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a Return like FormatSale but never sets the operator ID, so the OperatorID
		/// element is left out.
		/// </summary>
		public bool FormatReturn(CTerminalRec tr, CRegRead regread){

			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount(); 
			sChargeType = "Return";

			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}

			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sRefNo = sReferenceID;

			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a VoidSale request. The amount is sent as both Purchase and Authorize, the
		/// gratuity defaults to 0.00, the auth code goes in TranInfo, and RefNo is the record's
		/// reference number.
		/// </summary>
		public bool FormatVoid(CTerminalRec tr, CRegRead regread){
		
			Clear();	
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount();
			sChargeType = "VoidSale";
			sGratuity = tr.Req_Gratuity();
			sGratuity = sGratuity.Trim();
			if(sGratuity == "") sGratuity = "0.00";

			sAuthorizeTotal = tr.Req_GetAmount();

			sOperatorID = tr.Req_GetOperatorID();
 
			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}

			sChargeTotal = tr.Req_GetAmount();
			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sReferenceID = sRefNo;
			
			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds the same VoidSale TranCode as FormatVoid but sends no Gratuity. It adds
		/// AcqRefData from the response image and ProcessData from offset 199, both inside
		/// TranInfo.
		/// </summary>
		public bool FormatReversal(CTerminalRec tr, CRegRead regread){
			
			Clear();	
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = tr.Req_GetAmount();
			sChargeType = "VoidSale";
			sGratuity = tr.Req_Gratuity();
			sGratuity = sGratuity.Trim();
			if(sGratuity == "") sGratuity = "0.00";
			// Drops the gratuity after its default is applied, so the Amount block carries only
			// Purchase and Authorize.
			sGratuity = null;

			sAuthorizeTotal = tr.Req_GetAmount();

			sOperatorID = tr.Req_GetOperatorID();
 
			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}

			sChargeTotal = tr.Req_GetAmount();
			sOrderID = tr.Req_GetOrderNumber();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sAcqRefData = tr.Rsp_GetAuthResponseImage();
			sProcessData = tr.Req_GetProcessData();
			sReferenceID = sRefNo;
			
			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a PreAuth request with the amount as Purchase and Authorize plus the CVV, so AVS
		/// holds Zip and CVVData. FormatXML adds PartialAuth Allow because of the TranCode.
		/// </summary>
		public bool FormatPreAuth(CTerminalRec tr, CRegRead regread){

			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sBillPostalCode = tr.Req_GetZipCode();
			sChargeTotal = sAuthorizeTotal = tr.Req_GetAmount();
			sChargeType = "PreAuth";

			sOperatorID = tr.Req_GetOperatorID();
 
			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}

			sAuthorizeTotal = tr.Req_GetAmount();
			sBillPostalCode = tr.Req_GetZipCode();
			sCreditCardVerificationNumber = tr.Req_GetCVV();
			sOrderID = tr.Req_GetOrderNumber();
			sReferenceID = tr.Req_GetOrderNumber();
			sRefNo = sReferenceID;
			
			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds a PreAuthCapture request with PartialAuth Allow and AcqRefData read from the
		/// request area at offset 130, not from the response image. The gratuity gets no 0.00
		/// default, so a blank field sends an empty Gratuity element.
		/// </summary>
		public bool FormatCapture(CTerminalRec tr, CRegRead regread){

			Clear();
			sMerchantID = regread.GetMerchantID();
			sMemo = regread.GetMemo();
			sChargeTotal = tr.Req_GetAmount();
			sGratuity = tr.Req_Gratuity();
			sAuthorizeTotal = tr.Req_GetAmount();
			sChargeType = "PreAuthCapture";
			sPartialAuth = "Allow";

			sOperatorID = tr.Req_GetOperatorID();
 
			if(!tr.Req_GetCardUse()){
				sCreditCardNumber = tr.Req_GetAccountNumber();
				sExpireMonth = tr.Req_GetExpirationDate().Substring(2,2);
				sExpireYear = tr.Req_GetExpirationDate().Substring(0,2);
			}
			else{
				sTrack2 = tr.Req_GetTrack2();
			}

			sOrderID = tr.Req_GetOrderNumber();
			sAuthorizationCode = tr.Req_GetAuthorizationCode();
			sAcqRefData = tr.Req_GetAcqRefData();
			sRefNo = tr.Req_GetRefNo();
			sReferenceID = tr.Req_GetOrderNumber();
			sRefNo = sReferenceID;
			
			FormatXML();
			return true;
		}

		/// <summary>
		/// Builds nothing and returns false, leaving sXMLRequest as it was.
		/// </summary>
		public bool FormatBatchSettlement(CTerminalRec tr, CRegRead regread){
			return false;
		}


	}
}

namespace TerminalRecord{
	/// <summary>
	/// Wraps a byte record in which every field sits at a fixed offset and width. Text fields are
	/// ASCII, padded with NULs on write and cut at the first NUL and at trailing whitespace on
	/// read. Request and response accessors reuse overlapping offsets, such as byte 24 and the
	/// range from 130, so those bytes hold either request or response values, not both.
	/// </summary>
	class CTerminalRec
	{
		/// <summary>
		/// Shared by reference with the caller that supplied it or reads it back; Put calls change
		/// that same array.
		/// </summary>
		private byte[] trec;

		/// <summary>
		/// Keeps the caller's array itself. Accessors reach up to offset 255, so a shorter array
		/// makes them throw.
		/// </summary>
		public CTerminalRec(byte[] tr)
		{
			trec = tr;
		}

		public CTerminalRec()
		{
			int i;
			// A fresh record holds spaces, not zeros, in its binary fields too: Req_GetCardUse
			// returns true and Req_GetTxID returns 0x20202020.
			trec = new byte[256];
			for(i = 0; i < 256; i++)
				trec[i] = 32; // Fill with 0x20.
		}

		public void PutTerminalRecord(byte[] tr)
		{
			trec = tr;
		}

		public byte[] GetTerminalRecord()
		{
			return trec;
		}
		// MAIN TERMINAL RECORD SUPPORT.

		public String GetString(int nStart, int nLength)
		{
			// Scans at most nLength bytes and stops at the first NUL, then decodes ASCII and drops
			// trailing whitespace. Example: the bytes '1','2','3',0 give "123", and eight spaces
			// give an empty string, never null.
			int i;
			for(i = 0; i < nLength; i++)
			{
				if(trec[nStart + i] == 0) break;
			}
			if(i == 0) return "";
			return Encoding.ASCII.GetString(trec, nStart, i).TrimEnd();
		}
		/// <summary>
		/// Writes exactly nLength bytes. Shorter strings are padded with NULs, longer ones are cut
		/// to their first nLength characters, and non-ASCII characters are encoded as '?'. Example:
		/// PutString("12.50", 97, 9) stores five characters followed by four NULs.
		/// </summary>
		public void PutString(String ss, int nStart, int nLength)
		{
			Encoding.ASCII.GetBytes(ss.PadRight(nLength, '\0'), 0, nLength, trec, nStart);
		}		
		public void PutMessageType(int t)
		{
			// Byte 24 is also written by Req_PutUCType and Rsp_PutUCtype, so these three setters
			// overwrite one another.
			trec[24] = (byte) t;
		}
		public int GetMessageType()
		{
			return trec[24];
		}
		public void PutMessageStatus(int s)
		{
			// Values above 255 keep only their low byte, and byte 23 is cleared along with the
			// status.
			trec[22] = (byte) s;
			trec[23] = 0;
		}
		public int GetMessageStatus()
		{
			return trec[22];
		}
		public int GetTerminalNumber()
		{
			// Parses the three characters after the two-character prefix written by
			// PutTerminalNumber. A blank or non-numeric field makes int.Parse throw.
			return int.Parse(GetString(2, 3));
		}
		public void PutTerminalNumber(int n)
		{
			// Example: n = 7 writes "21007" followed by NULs across 22 bytes, and
			// GetTerminalNumber reads "007" back as 7. Numbers above 999 spill into byte 5 and do
			// not round-trip.
			PutString(("21" + n.ToString().PadLeft(3, '0')).PadRight(22, '\0'), 0, 22);
		}

		///*****************GetTxID*****************************************
		///This function returns the trec's transaction identifier.
		///This number is stored in the trec as four binary bytes, but it is
		///used by the device and the host to uniquely identify the transaction.
		///Because the identifier is unique, is can also be used to
		///reference the trec.This is in fact, the identifier used in the 
		///DsiRegisterTransactionCompletion and LockTRecId from Device Interface.
		///The transaction identifier is assigned in the InitTRec function.
		///
		///RETURNS: The trec's transaction identifier.
		///Also see: ***InitTRec, ***PutTxID, ***FormResetTxIdRequest
		///
		public int Req_GetTxID()
		{
			/* get a integer the length of 4 bytes*/
			int nID = 0;
			int i;
			// Bytes 251-254 are little-endian, and the loop starts at 254, the most significant
			// byte. Example: bytes 04 03 02 01 at 251-254 give 0x01020304.
			for(i = 0; i < 4; i++)
				nID = 256 * nID + trec[254 - i];
			/* return the id */
			return nID;
		}
		/// <summary>
		/// Writes the low byte to 251 and the high byte to 254, the layout Req_GetTxID reads. These
		/// four bytes lie inside the RefNo field at 250-255.
		/// </summary>
		public void Req_PutTxID(int nID)
		{
			trec[251] = (byte) (nID & 0xFF);
			trec[252] = (byte) ((nID & 0xFF00) / 256);
			trec[253] = (byte) ((nID & 0xFF0000) / (65536));
			trec[254] = (byte) ((nID & 0xFF000000) / (16777216));
		}


		
		/// <summary>
		/// Drops the character third from the end, taken as the decimal point, and reads the rest
		/// as cents. Example: "12.50" becomes "1250" and returns 12.50. Fewer than three characters
		/// return 0, and non-digits make long.Parse throw.
		/// </summary>
		public decimal Req_GetDecimalGratuityAmt()
		{
			String sTranAmt = GetString( 171, 8); 
			if (sTranAmt == null) 
				return 0;
			if (sTranAmt.Length < 3)
				return 0;
			String sFormatted = sTranAmt.Substring(0, sTranAmt.Length-3) + 
				sTranAmt.Substring(sTranAmt.Length - 2, 2);
			long nAmt = long.Parse(sFormatted);
			return nAmt / 100m;
		}
		public void Req_PutUCType(int n)
		{
			trec[24] = (byte) n;
		}
		public int Req_GetUCType()
		{
			return trec[24];
		}
		public void Req_PutCardUse(bool b)
		{
			if(b == true) trec[25] = 1;
			else trec[25] = 0;
		}
		/// <summary>
		/// Any non-zero byte counts as true, so the ccRequest Format methods then use Track2
		/// instead of the account number.
		/// </summary>
		public bool Req_GetCardUse()
		{
			if(trec[25] == 0) return false;
			return true;
		}
		public void Req_PutTransactionCode(int n)
		{
			// Example: 5 is stored as "005". Values over 999 are cut to their first three digits.
			PutString(n.ToString().PadLeft(3, '0'), 27, 3);
		}
		public int Req_GetTransactionCode()
		{
			string str = GetString(27, 3);
			// A field of spaces reads as empty and gives 0.
			if(str.Length > 0) return int.Parse(str);
			return 0;
		}
		public void Req_PutAccountNumber(String acctn)
		{
			PutString(acctn, 30, 21);
		}
		public string Req_GetAccountNumber()
		{
			return GetString(30, 21);
		}
		public void Req_PutExpirationDate(string expDate)
		{
			PutString(expDate, 51, 5);
		}
		public string Req_GetExpirationDate()
		{
			return GetString(51, 5);
		}
		public void Req_PutTrack2(string track2)
		{
			PutString(track2, 56, 41);
		}
		public string Req_GetTrack2()
		{
			return GetString(56, 41);
		}
		public void Req_PutAmount(String amount)
		{
			PutString(amount, 97, 9);
		}
		public string Req_GetAmount()
		{
			return GetString(97, 8);
		}
		public string Req_Gratuity()
		{
			return GetString(171, 8);
		}
		public string Req_GetProcessData()
		{
			return GetString(199, 16);
		}
		public decimal Req_GetDecimalAmount()
		{
			String sTranAmt = GetString( 97, 8); 
			if (sTranAmt.Length < 3)
				return 0;

			// ugly fix: for negative numbers, leading slot is '-'
			sTranAmt = sTranAmt.Replace('-', ' ');

			// long.Parse skips the leading space left where '-' was, so "-5.00" becomes " 500" and
			// returns 5.00, the amount without its sign.
			String sFormatted = sTranAmt.Substring(0, sTranAmt.Length-3) + 
				sTranAmt.Substring(sTranAmt.Length - 2, 2);
			long nAmt = long.Parse(sFormatted);
			return nAmt / 100m;
		}
		public void Req_PutAuthorizationCode(string AuthCode)
		{
			PutString(AuthCode, 106, 7);
		}
		public string Req_GetAuthorizationCode()
		{
			return GetString(106, 7);
		}
		public void Req_PutAlternateMerchantCode(string cd)
		{
			PutString(cd, 113, 2);
		}
		public string Req_GetAlternateMerchantCode()
		{
			return GetString(113, 2);
		}
		// ORder Number is ALSO called Reference Number or Ref Number.
		public void Req_PutOrderNumber(string orderNumber)
		{
			PutString(orderNumber, 115, 7);
		}
		public string Req_GetOrderNumber()
		{
			return GetString(115, 7);
		}
		// String to represent the reference number of the transaction.
		public void Req_PutRefNo(string RefNo)
		{
			PutString(RefNo, 250, 6);
		}
		public string Req_GetRefNo()
		{
			return GetString(250, 6);
		}
		/// <summary>
		/// Reads the first four of the five employee-number bytes at 122.
		/// </summary>
		public string Req_GetOperatorID()
		{
			return GetString(122, 4);
		}
		public void Req_PutEmployeeNumber(string empNo)
		{
			PutString(empNo, 122, 5);
		}
		public string Req_GetEmployeeNumber()
		{
			return GetString(122, 5);
		}
		public void Req_PutAuthorizationType(char t)
		{
			PutString(t.ToString(), 127, 1);
		}
		public char Req_GetAuthorizationType()
		{
			string at = GetString(127, 1);
			// An empty field returns the NUL character instead of throwing.
			if(at == "") return (char) 0;
			else{
				return at.ToCharArray(0, 1)[0];
			}
		}
		public void Req_PutCashOutFlag(char t)
		{
			PutString(new String(t, 1), 128, 1);
		}
		public char Req_GetCashOutFlag()
		{
			// Needs a non-blank byte at 128. An empty field leaves nothing for ToCharArray(0, 1),
			// and it throws.
			return GetString(128, 1).ToCharArray(0, 1)[0];
		}
		public void Req_PutPinPadKsn(byte[] ppk)
		{
		}
		public byte[] Req_GetPinPadKsn()
		{
			byte[] b = new byte[16];
			return b;
		}
		public byte[] Req_GetPinPadBlock()
		{
			// Copies bytes 146-161 raw, bypassing GetString, so NULs and spaces are kept. This
			// range lies inside the AcqRefData field at 130.
			byte[] b = new byte[16];
			for(int i = 0; i < 16; i++)
				b[i] = trec[i + 146];
			return b;
		}
		public void Req_PutMoneyBack(string money)
		{
			PutString(money, 164, 8);
		}
		public string Req_GetMoneyBack()
		{
			return GetString(164, 8);
		}
		public string Req_GetZipCode()
		{
			return GetString(180, 9);
			
		}
		public void Req_PutZipCode(string sZipCode)
		{
			PutString(sZipCode, 180, 9);
		}
		public string Req_GetCVV()
		{
			return GetString(189, 6);
		}
		public void Req_PutCVV(string sCVV)
		{
			PutString(sCVV, 189, 6);
		}
		public string Req_GetAcqRefData()
		{
				// Spans 130-249, which covers the pin block, money-back, gratuity, zip, CVV and
				// process-data offsets, so writing it replaces all of them.
				return GetString(130, 120);
		}
		public void Req_PutAcqRefData(string sAcqRefData)
		{
			PutString(sAcqRefData, 130, 120);
		}

		// Responses:
		public void Rsp_PutUCtype(int uctype)
		{
			// Stores the ASCII digit, so 3 is stored as 51 ('3'). Rsp_GetUCtype gives back 3.
			trec[24] = (byte) (48 + uctype);
		}
		public int Rsp_GetUCtype()
		{
			return trec[24] - 48;
		}
		public void Rsp_PutAuthorizationCode(string s)
		{
			// Bytes 25-26 overlap the request card-use flag at 25. The message at 27-56 overlaps
			// the request transaction code and account number.
			PutString(s, 25, 2);
		}
		public string Rsp_GetAuthorizationCode()
		{
			return GetString(25, 2);
		}
		public void Rsp_PutAuthorizationMessage(string s)
		{
			PutString(s, 27, 30);
		}
		public string Rsp_GetAuthorizationMessage()
		{
			return GetString(27, 30);
		}
		public void Rsp_PutAuthorizationNumber(string s)
		{
			PutString(s, 57, 6);
		}
		public string Rsp_GetAuthorizationNumber()
		{
			return GetString(57, 6);
		}
		public void Rsp_PutBalance(string s)
		{
			PutString(s, 210, 8);
		}
		public void Rsp_PutCreditAuthorizationAmount(string s)
		{
			PutString(s, 220, 8);
		}
		public void Rsp_PutCreditPurchaseAmount(string s)
		{
			PutString(s, 230, 8);
		}
		public void Rsp_PutAuthorizationRefNo(string s)
		{
			PutString(s, 240, 6);
		}
		public string Rsp_GetAuthorizationRefNo()
		{
			return GetString(240, 6);
		}
		public void Rsp_PutDate(string s)
		{
			PutString(s, 63, 6);
		}
		public string Rsp_GetDate()
		{
			return GetString(63, 6);
		}
		public void Rsp_PutTime(string s)
		{
			PutString(s, 69, 4);
		}
		public string Rsp_GetTime()
		{
			return GetString(69, 4);
		}
		public void Rsp_PutInputType(int n)
		{
			// Only 1 and 2 are written; any other value leaves byte 73 unchanged.
			switch(n){
				case 1: PutString("1",73, 1);
					break;
				case 2: PutString("2",73,1);
					break;
				default:
					break;
			}
		}
		public int Rsp_GetInputType()
		{
			String str = GetString(73, 1);
			// A blank byte reads as 0, and a non-digit makes int.Parse throw.
			if(str.Length > 0) return int.Parse(str);
			return 0;
		}
		public void Rsp_PutCreditCardType(string s)
		{
			PutString(s, 74, 2);
		}
		public string Rsp_GetCreditCardType()
		{
			return GetString(74, 2);
		}
		public void Rsp_PutActionCode(string s)
		{
			PutString(s, 76, 3);
		}
		public string Rsp_GetActionCode()
		{
			return GetString(76, 3);
		}
		public void Rsp_PutAuthResponseImage(string s)
		{
			// Spans 79-198. FormatVoiceAuth, FormatQuery and FormatReversal send this value as
			// AcqRefData.
			PutString(s, 79, 120);
		}
		public string Rsp_GetAuthResponseImage()
		{
			return GetString(79, 120);
		}
		public void Rsp_PutProcessData(string s)
		{
			// Uses the same bytes as Req_GetProcessData, so a value stored here is what
			// FormatReversal sends.
			PutString(s, 199, 16);
		}
		public string Rsp_GetProcessData()
		{
			return GetString(199, 16);
		}
		public void Rsp_PutTxID(Int32 id)
		{
			// Uses the same byte order as Req_PutTxID, with the low byte at 251.
			trec[251] = (byte) (id & 0xFF);
			trec[252] = (byte) ((id / 256) & 0xFF);
			trec[253] = (byte) ((id / 65536) & 0xFF);
			trec[254] = (byte) ((id / 16777216) & 0xFF);
		}
		public void Rsp_PutMerchantID(string s)
		{
			PutString(s, 130, 20);
		}
		public string Rsp_GetMerchantID()
		{
			return GetString(130, 20);
		}
		public void Rsp_PutBatchNo(string s)
		{
			PutString(s, 150, 10);
		}
		public string Rsp_GetBatchNo()
		{
			return GetString(150, 10);
		}
		public void Rsp_PutAuthorizationType(char c)
		{
			// Stores the character code directly rather than through PutString, so characters
			// above 255 keep only their low byte.
			trec[127] = (byte) c;
		}
		
	}
}
namespace RegRead {

	/// <summary>
	/// Loads connection and merchant settings from the local-machine registry. Its getters return
	/// null until RegRead has run.
	/// </summary>
	public class CRegRead{

		private String sServerIP;
		private String sMerchantID;
		private String sMemo;

		/// <summary>
		/// These fallbacks are used when a value is missing, including right after the keys are
		/// created. No values are written back.
		/// </summary>
		private const string sUrlDefault = "x1.mercurydev.net";
		private const string sMerchantDefault = "YOUR_MERCHANT_ID";
		private const string sPasswordDefault = "YOUR_MEMO_PASSWORD";

		/// <summary>
		/// An ordinary method, not a constructor, so callers must invoke it before using the
		/// getters. It walks down to the Mercury key under LocalMachine and creates each key on the
		/// path that is missing. Opening the upper keys for writing, or creating any key, needs
		/// write access to that part of the registry, and the calls throw without it.
		/// </summary>
		public void RegRead(){

			Microsoft.Win32.RegistryKey sk1 = Microsoft.Win32.Registry.LocalMachine;
			Microsoft.Win32.RegistryKey sk2, sk3, sk4, sk5;

			if((sk5 = sk1.OpenSubKey("Software", true)) == null) sk5 = sk1.CreateSubKey("Software");
			sk1 = sk5;

			if((sk4 = sk1.OpenSubKey("QualeFen", true)) == null) 
				sk4 = sk1.CreateSubKey("QualeFen");
			sk1 = sk4;

			if((sk3 = sk1.OpenSubKey("Credit Authorization", true)) == null) 
				sk3 = sk1.CreateSubKey("Credit Authorization");
			sk1 = sk3;

			// Mercury is opened read-only when it exists. Only a newly created Mercury key gets
			// read-write subtree permission.
			if((sk2 = sk1.OpenSubKey("Mercury")) == null) 
				sk2 = sk1.CreateSubKey("Mercury",
					Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
			sk1 = sk2;
			// Closes the parent keys once Mercury is held. sk1 now refers to Mercury and is closed
			// after the reads.
			sk3.Close(); sk4.Close(); sk5.Close();

			// Registry exists.
			sServerIP = 
				sk1.GetValue("ServerIP", sUrlDefault).ToString();
			// GetValue returns the default when the value is absent, and ToString turns other
			// registry types, such as a DWORD, into text.
			sMerchantID = 
				sk1.GetValue("MerchantID", sMerchantDefault).ToString();
			sMemo = 
				sk1.GetValue("Memo", sPasswordDefault).ToString();
			sk1.Close();            
			
		}

		public String GetServerIP() { return sServerIP; }
		public String GetMerchantID() { return sMerchantID; }
		public String GetMemo() { return sMemo; }

	}
}
