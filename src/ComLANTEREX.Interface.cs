/*
 * Declares the COM contract of ComLANTEREX. The class implements `_ComLANTEREX`, a fixed-GUID
 * interface whose methods, properties and string-returning JSON and XML variants each carry an
 * explicit DispId. A second, dispatch-only interface and a matching delegate describe a single
 * callback that takes one string. `clsMembers` is a plain holder of public string fields plus a
 * bool `Result`, and one `VFI_TxnCancel` overload accepts it whole. Many calls come in pairs: a
 * parameterless form, and a form taking strings that often returns status through `ref RespCode`
 * and `ref RespMess`.
 */
using System;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// The GUID fixes the interface identity seen by registered COM clients, so changing it or
        /// any DispId breaks callers already compiled or scripted against it. With no InterfaceType
        /// attribute the interface is exported as dual, so early-bound clients also depend on
        /// declaration order; new members are safest appended after DispId 163 rather than inserted
        /// between existing ones.
        /// </summary>
        [System.Runtime.InteropServices.Guid("72fe1453-1651-4ac3-9fd2-d756f3342523")]
        [System.Runtime.InteropServices.ComVisible(true)]
        public interface _ComLANTEREX
        {

            /// <summary>
            /// `Install` and `Uninstall` return nothing, so a COM caller learns of failure only
            /// through an exception surfaced as an HRESULT.
            /// </summary>
            [System.Runtime.InteropServices.DispId(1)]
            void Install();

            [System.Runtime.InteropServices.DispId(2)]
            void Uninstall();

            /// <summary>
            /// The only member turning a string into bytes. Over IDispatch the `byte[]` result
            /// travels as a SAFEARRAY of bytes.
            /// </summary>
            [System.Runtime.InteropServices.DispId(3)]
            byte[] ByteStrToByte(string str);

            /// <summary>
            /// COM has no overloading, so each overload of a name gets its own DispId (here 4 and
            /// 5). Late-bound callers pick an overload by that id, not by argument count.
            /// </summary>
            [System.Runtime.InteropServices.DispId(4)]
            bool VFI_DoSetup();

            /// <summary>
            /// `RespCode` and `RespMess` are by-reference, so the callee can write values back into
            /// the caller's variables as well as returning the bool.
            /// </summary>
            [System.Runtime.InteropServices.DispId(5)]
            bool VFI_DoSetup(ref string RespCode, ref string RespMess);

            /// <summary>
            /// `VFI_InitializeAll`, `VFI_Initialize` and `VFI_Deinitialize` take no arguments, so
            /// any settings they rely on must already be held by the object, for instance through
            /// `SetSettings`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(6)]
            bool VFI_InitializeAll();

            [System.Runtime.InteropServices.DispId(7)]
            bool VFI_Initialize();

            [System.Runtime.InteropServices.DispId(8)]
            bool VFI_Deinitialize();

            /// <summary>
            /// `FieldID` is a 16-bit `short` passed by reference, so ids are limited to
            /// -32768..32767 and the callee may overwrite the caller's variable.
            /// </summary>
            [System.Runtime.InteropServices.DispId(9)]
            string VFI_GetFieldValue(ref short FieldID);

            /// <summary>
            /// Both the field id and the value are by-reference, mirroring `VFI_GetFieldValue`; the
            /// bool reports the outcome rather than returning data.
            /// </summary>
            [System.Runtime.InteropServices.DispId(10)]
            bool VFI_SetFieldValue(ref short FieldID, ref string TValue);

            /// <summary>
            /// Parameterless forms such as this one have no inputs or ref outputs. Whatever they
            /// act on must already be on the object, and their only direct result is the bool.
            /// </summary>
            [System.Runtime.InteropServices.DispId(11)]
            bool VFI_GetAuth();

            [System.Runtime.InteropServices.DispId(12)]
            bool VFI_VoidTrans();

            [System.Runtime.InteropServices.DispId(13)]
            bool VFI_Settle();

            [System.Runtime.InteropServices.DispId(14)]
            bool VFI_Report();

            [System.Runtime.InteropServices.DispId(15)]
            bool VFI_TxnStatus();

            [System.Runtime.InteropServices.DispId(16)]
            bool VFI_Status();

            /// <summary>
            /// One of three ways the contract exposes the current instruction: this method, the
            /// read-only `GetSet_CurrentInstruction` property (DispId 96) and
            /// `getCurrentInstruction_Xml` (DispId 160).
            /// </summary>
            [System.Runtime.InteropServices.DispId(17)]
            string getCurrentInstruction();

            [System.Runtime.InteropServices.DispId(18)]
            bool VFI_GetWaitTime();

            [System.Runtime.InteropServices.DispId(19)]
            bool VFI_GetReversal();

            [System.Runtime.InteropServices.DispId(20)]
            bool VFI_GetRefund();

            [System.Runtime.InteropServices.DispId(21)]
            bool VFI_GetCardData();

            /// <summary>
            /// Takes only two strings and returns a bool with no ref outputs. Other cancel entry
            /// points are `VFI_TxnCancel_Json` (DispId 143) and the `clsMembers` overload (DispId
            /// 163).
            /// </summary>
            [System.Runtime.InteropServices.DispId(22)]
            bool VFI_TxnCancel(string Terminalid, string ECRRcptNum);

            /// <summary>
            /// This eight-argument overload returns status through `ref RespCode` and `ref
            /// RespMess`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(23)]
            bool VFI_GetAuth(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string OrgionalRcptNum, string ECRRcptNum, ref string RespCode, ref string RespMess);

            /// <summary>
            /// The fifteen-argument overload takes only by-value strings and has no ref outputs, so
            /// its direct result is just the bool. All amounts and numbers arrive as strings,
            /// leaving format and range checks to the implementation.
            /// </summary>
            [System.Runtime.InteropServices.DispId(24)]
            bool VFI_GetAuth(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo, string VoucherNo, string Surcharge, string AddInInfo1, string AddInInfo2, string AddInInfo3, string AddInInfo4, string AddInInfo5);

            /// <summary>
            /// Same shape as the other parameterised calls: input strings first, then the two
            /// by-reference response strings last.
            /// </summary>
            [System.Runtime.InteropServices.DispId(25)]
            bool VFI_VoidTrans(string TerminalID, string Amount, string VoidRcptNum, string ECRRcptNum, ref string RespCode, ref string RespMess);

            /// <summary>
            /// `VFI_Settle`, `VFI_Report` and the following calls up to DispId 33 share one
            /// pattern: an id string (named `TerminalID` or `TID`), optional extra inputs, then
            /// `ref RespCode, ref RespMess`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(26)]
            bool VFI_Settle(string TerminalID, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(27)]
            bool VFI_Report(string TerminalID, string ReportType, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(28)]
            bool VFI_GetWaitTime(string TID, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(29)]
            bool VFI_GetReversal(string TID, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(30)]
            bool VFI_GetRefund(string TID, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(31)]
            bool VFI_GetCardData(string TID, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(32)]
            bool VFI_TxnStatus(string TerminalID, string ECRRcptNum, ref string RespCode, ref string RespMess);

            [System.Runtime.InteropServices.DispId(33)]
            bool VFI_Status(string TerminalID, ref string RespCode, ref string RespMess);

            /// <summary>
            /// All settings are written in one call. `Timeout` is a `short`, so it cannot exceed
            /// 32767, while `TxnTimeout`, `UploadTimeout` and `DelayTimeout` are `Int32`. The bool
            /// reports whether the settings were accepted.
            /// </summary>
            [System.Runtime.InteropServices.DispId(34)]
            bool SetSettings(string PortName, Int32 BaudRate, short Timeout, Int32 TxnTimeout, Int32 UploadTimeout, string TracePath, bool flgTrace, bool flgWaitRes, bool Delay, Int32 DelayTimeout);

            /// <summary>
            /// Parameters match `SetSettings` in order and type but are all by-reference, so one
            /// call can fill every setting into the caller's variables.
            /// </summary>
            [System.Runtime.InteropServices.DispId(35)]
            bool GetSettings(ref string PortName, ref Int32 BaudRate, ref short Timeout, ref Int32 TxnTimeout, ref Int32 UploadTimeout, ref string TracePath, ref bool flgTrace, ref bool flgWaitRes, ref bool Delay, ref Int32 DelayTimeout);

            /// <summary>
            /// `Llen` is passed apart from the array, so it need not equal `RxPkt.Length`. The
            /// decoded text comes back through the by-reference `strMsg`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(36)]
            bool ProcessBlock(Byte[] RxPkt, Int32 Llen, ref string strMsg);

            /// <summary>
            /// Same as `ProcessBlock` plus the `flgxml` flag, with a distinct DispId because COM
            /// cannot overload.
            /// </summary>
            [System.Runtime.InteropServices.DispId(37)]
            bool ProcessBlock1(Byte[] RxPkt, Int32 Llen, ref string strMsg, bool flgxml);

            /// <summary>
            /// `VFI_KeyLogOn` has two overloads with non-adjacent DispIds (38 and 40). Late binding
            /// does not care about that gap; dual-interface slots follow declaration order instead.
            /// </summary>
            [System.Runtime.InteropServices.DispId(38)]
            bool VFI_KeyLogOn(string TerminalId);

            [System.Runtime.InteropServices.DispId(39)]
            bool VFI_GetTidMid();

            [System.Runtime.InteropServices.DispId(40)]
            bool VFI_KeyLogOn();

            /// <summary>
            /// Unlike `VFI_GetReprint_Xml`, this form returns only a bool, so any reprinted data
            /// must be read from object state afterwards.
            /// </summary>
            [System.Runtime.InteropServices.DispId(41)]
            bool VFI_GetReprint(string TerminalId, string MessNum);

            [System.Runtime.InteropServices.DispId(42)]
            bool VFI_GetReprint();

            /// <summary>
            /// Here `RespCode` is an input passed by value, unlike the ref outputs elsewhere, so
            /// these four calls cannot return a code through it. They differ only in the name of
            /// their third string.
            /// </summary>
            [System.Runtime.InteropServices.DispId(43)]
            bool VFI_SelectedDCCOffer(string TerminalId, string RespCode, string DCC_OptIn);
            [System.Runtime.InteropServices.DispId(44)]
            bool VFI_SelectEPPOffer(string TerminalId, string RespCode, string EPP_TenorIndex);
            [System.Runtime.InteropServices.DispId(45)]
            bool VFI_ConfirmEPPOffer(string TerminalId, string RespCode, string EPP_Confirmation);
            [System.Runtime.InteropServices.DispId(46)]
            bool VFI_EPPMerchantInvoice(string TerminalId, string RespCode, string EPPMerchantInvoiceNo);
            /// <summary>
            /// Takes only the terminal id and returns a bool. `VFI_GetTerminalInfo_Xml` (DispId
            /// 159) is the string-returning variant.
            /// </summary>
            [System.Runtime.InteropServices.DispId(47)]
            bool VFI_GetTerminalInfo(string TerminalId);

            /// <summary>
            /// Parameterless counterparts of DispIds 43–47. They have no arguments, so their inputs
            /// must already be on the object.
            /// </summary>
            [System.Runtime.InteropServices.DispId(48)]
            bool VFI_SelectedDCCOffer();
            [System.Runtime.InteropServices.DispId(49)]
            bool VFI_SelectEPPOffer();
            [System.Runtime.InteropServices.DispId(50)]
            bool VFI_ConfirmEPPOffer();
            [System.Runtime.InteropServices.DispId(51)]
            bool VFI_EPPMerchantInvoice();
            [System.Runtime.InteropServices.DispId(52)]
            bool VFI_GetTerminalInfo();

            /// <summary>
            /// The property and both accessors carry the same DispId. IDispatch tells a read from a
            /// write by the invoke flags, not by a separate id.
            /// </summary>
            [System.Runtime.InteropServices.DispId(53)]
            string GetSet_VFI_ECRRcptNum { [System.Runtime.InteropServices.DispId(53)] get; [System.Runtime.InteropServices.DispId(53)] set; }
            [System.Runtime.InteropServices.DispId(54)]
            string GetSet_VFI_TransType { [System.Runtime.InteropServices.DispId(54)] get; [System.Runtime.InteropServices.DispId(54)] set; }
            [System.Runtime.InteropServices.DispId(55)]
            string GetSet_VFI_Amount { [System.Runtime.InteropServices.DispId(55)] get; [System.Runtime.InteropServices.DispId(55)] set; }
            /// <summary>
            /// A property with only `get` can be read but not assigned by COM callers; assigning
            /// one fails at the call.
            /// </summary>
            [System.Runtime.InteropServices.DispId(56)]
            string GetSet_VFI_CashAmount { [System.Runtime.InteropServices.DispId(56)] get; }
            [System.Runtime.InteropServices.DispId(57)]
            string GetSet_VFI_CardNum { [System.Runtime.InteropServices.DispId(57)] get; [System.Runtime.InteropServices.DispId(57)] set; }
            [System.Runtime.InteropServices.DispId(58)]
            string GetSet_VFI_Expiry { [System.Runtime.InteropServices.DispId(58)] get; }
            [System.Runtime.InteropServices.DispId(59)]
            string GetSet_VFI_CHName { [System.Runtime.InteropServices.DispId(59)] get; }
            [System.Runtime.InteropServices.DispId(60)]
            string GetSet_VFI_MessNum { [System.Runtime.InteropServices.DispId(60)] get; [System.Runtime.InteropServices.DispId(60)] set; }
            [System.Runtime.InteropServices.DispId(61)]
            string GetSet_VFI_CardSchemeName { [System.Runtime.InteropServices.DispId(61)] get; }
            [System.Runtime.InteropServices.DispId(62)]
            string GetSet_VFI_TransSource { [System.Runtime.InteropServices.DispId(62)] get; }
            [System.Runtime.InteropServices.DispId(63)]
            string GetSet_VFI_AuthMode { [System.Runtime.InteropServices.DispId(63)] get; }
            [System.Runtime.InteropServices.DispId(64)]
            string GetSet_VFI_CHVerification { [System.Runtime.InteropServices.DispId(64)] get; }

            /// <summary>
            /// Read-only properties for the response code and message, alongside the by-reference
            /// `RespCode`/`RespMess` outputs on the parameterised methods.
            /// </summary>
            [System.Runtime.InteropServices.DispId(65)]
            string GetSet_VFI_RespCode { [System.Runtime.InteropServices.DispId(65)] get; }
            [System.Runtime.InteropServices.DispId(66)]
            string GetSet_VFI_RespMess { [System.Runtime.InteropServices.DispId(66)] get; }
            [System.Runtime.InteropServices.DispId(67)]
            string GetSet_VFI_ApprovalCode { [System.Runtime.InteropServices.DispId(67)] get; }
            [System.Runtime.InteropServices.DispId(68)]
            string GetSet_VFI_DateTime { [System.Runtime.InteropServices.DispId(68)] get; }
            [System.Runtime.InteropServices.DispId(69)]
            string GetSet_VFI_EMV_Label { [System.Runtime.InteropServices.DispId(69)] get; }
            [System.Runtime.InteropServices.DispId(70)]
            string GetSet_VFI_EMV_AID { [System.Runtime.InteropServices.DispId(70)] get; }
            [System.Runtime.InteropServices.DispId(71)]
            string GetSet_VFI_EMV_TVR { [System.Runtime.InteropServices.DispId(71)] get; }
            [System.Runtime.InteropServices.DispId(72)]
            string GetSet_VFI_EMV_TSI { [System.Runtime.InteropServices.DispId(72)] get; }
            [System.Runtime.InteropServices.DispId(73)]
            string GetSet_VFI_EMV_AC { [System.Runtime.InteropServices.DispId(73)] get; }
            /// <summary>
            /// `TIPAmount`, `PreauthComplAmount`, `VoidReceiptNum` and `OrgionalRcptNum` have
            /// setters, so callers can assign them before calling a parameterless method.
            /// </summary>
            [System.Runtime.InteropServices.DispId(74)]
            string GetSet_VFI_TIPAmount { [System.Runtime.InteropServices.DispId(74)] get; [System.Runtime.InteropServices.DispId(74)] set; }
            [System.Runtime.InteropServices.DispId(75)]
            string GetSet_VFI_PreauthComplAmount { [System.Runtime.InteropServices.DispId(75)] get; [System.Runtime.InteropServices.DispId(75)] set; }
            [System.Runtime.InteropServices.DispId(76)]
            string GetSet_VFI_VoidReceiptNum { [System.Runtime.InteropServices.DispId(76)] get; [System.Runtime.InteropServices.DispId(76)] set; }
            [System.Runtime.InteropServices.DispId(77)]
            string GetSet_VFI_OrgionalRcptNum { [System.Runtime.InteropServices.DispId(77)] get; [System.Runtime.InteropServices.DispId(77)] set; }
            /// <summary>
            /// Counts and amounts are exposed as strings like every other property here, so nothing
            /// in the contract enforces numeric format or range.
            /// </summary>
            [System.Runtime.InteropServices.DispId(78)]
            string GetSet_VFI_DBCount { [System.Runtime.InteropServices.DispId(78)] get; }
            [System.Runtime.InteropServices.DispId(79)]
            string GetSet_VFI_DBAmount { [System.Runtime.InteropServices.DispId(79)] get; }
            [System.Runtime.InteropServices.DispId(80)]
            string GetSet_VFI_CRCount { [System.Runtime.InteropServices.DispId(80)] get; }
            [System.Runtime.InteropServices.DispId(81)]
            string GetSet_VFI_CRAmount { [System.Runtime.InteropServices.DispId(81)] get; }
            [System.Runtime.InteropServices.DispId(82)]
            string GetSet_VFI_AdditionalInfo { [System.Runtime.InteropServices.DispId(82)] get; }
            [System.Runtime.InteropServices.DispId(83)]
            string GetSet_VFI_ReportType { [System.Runtime.InteropServices.DispId(83)] get; [System.Runtime.InteropServices.DispId(83)] set; }
            /// <summary>
            /// `GetSet_VFI_TID` is settable while `GetSet_VFI_MID` and `GetSet_VFI_Batch` are
            /// get-only.
            /// </summary>
            [System.Runtime.InteropServices.DispId(84)]
            string GetSet_VFI_TID { [System.Runtime.InteropServices.DispId(84)] get; [System.Runtime.InteropServices.DispId(84)] set; }
            [System.Runtime.InteropServices.DispId(85)]
            string GetSet_VFI_MID { [System.Runtime.InteropServices.DispId(85)] get; }
            [System.Runtime.InteropServices.DispId(86)]
            string GetSet_VFI_Batch { [System.Runtime.InteropServices.DispId(86)] get; }
            [System.Runtime.InteropServices.DispId(87)]
            string GetSet_VFI_EMV_CID { [System.Runtime.InteropServices.DispId(87)] get; }
            [System.Runtime.InteropServices.DispId(88)]
            string GetSet_VFI_ExchRate { [System.Runtime.InteropServices.DispId(88)] get; }
            [System.Runtime.InteropServices.DispId(89)]
            string GetSet_VFI_PYCAmount { [System.Runtime.InteropServices.DispId(89)] get; }
            [System.Runtime.InteropServices.DispId(90)]
            string GetSet_VFI_MarkUp { [System.Runtime.InteropServices.DispId(90)] get; }
            [System.Runtime.InteropServices.DispId(91)]
            string GetSet_VFI_PYCCurr { [System.Runtime.InteropServices.DispId(91)] get; }
            [System.Runtime.InteropServices.DispId(92)]
            string GetSet_VFI_PYCCurrName { [System.Runtime.InteropServices.DispId(92)] get; }
            /// <summary>
            /// `GetSet_VFI_OptOut` is the only settable member among the DispIds 88–94 group.
            /// </summary>
            [System.Runtime.InteropServices.DispId(93)]
            string GetSet_VFI_OptOut { [System.Runtime.InteropServices.DispId(93)] get; [System.Runtime.InteropServices.DispId(93)] set; }
            [System.Runtime.InteropServices.DispId(94)]
            string GetSet_VFI_QPSVeps { [System.Runtime.InteropServices.DispId(94)] get; }
            [System.Runtime.InteropServices.DispId(95)]
            string GetSet_VFI_RetRefNo { [System.Runtime.InteropServices.DispId(95)] get; [System.Runtime.InteropServices.DispId(95)] set; }
            [System.Runtime.InteropServices.DispId(96)]
            string GetSet_CurrentInstruction { [System.Runtime.InteropServices.DispId(96)] get; }

            [System.Runtime.InteropServices.DispId(97)]
            string GetSet_VFI_Epp_Tenor { [System.Runtime.InteropServices.DispId(97)] get; }
            [System.Runtime.InteropServices.DispId(98)]
            string GetSet_VFI_Epp_Invoice { [System.Runtime.InteropServices.DispId(98)] get; }

            [System.Runtime.InteropServices.DispId(99)]
            string GetSet_VFI_Redeemedpoints { [System.Runtime.InteropServices.DispId(99)] get; }
            [System.Runtime.InteropServices.DispId(100)]
            string GetSet_VFI_RedeemedAmount { [System.Runtime.InteropServices.DispId(100)] get; }
            /// <summary>
            /// `GetSet_VFI_VoucherNo`, `GetSet_VFI_Surcharge` and `GetSet_VFI_CompAmount` are
            /// settable; the points, redeemed amount and coupon message beside them are read-only.
            /// </summary>
            [System.Runtime.InteropServices.DispId(101)]
            string GetSet_VFI_VoucherNo { [System.Runtime.InteropServices.DispId(101)] get; [System.Runtime.InteropServices.DispId(101)] set; }
            [System.Runtime.InteropServices.DispId(102)]
            string GetSet_VFI_CouponMessage { [System.Runtime.InteropServices.DispId(102)] get; }
            [System.Runtime.InteropServices.DispId(103)]
            string GetSet_VFI_Surcharge { [System.Runtime.InteropServices.DispId(103)] get; [System.Runtime.InteropServices.DispId(103)] set; }
            [System.Runtime.InteropServices.DispId(104)]
            string GetSet_VFI_CompAmount { [System.Runtime.InteropServices.DispId(104)] get; [System.Runtime.InteropServices.DispId(104)] set; }
            /// <summary>
            /// `AddInInfo1` to `AddInInfo5` are settable, matching the five `AddInInfo` arguments
            /// of the fifteen-argument `VFI_GetAuth`. The `AddInfo` properties below are read-only.
            /// </summary>
            [System.Runtime.InteropServices.DispId(105)]
            string GetSet_VFI_AddInInfo1 { [System.Runtime.InteropServices.DispId(105)] get; [System.Runtime.InteropServices.DispId(105)] set; }
            [System.Runtime.InteropServices.DispId(106)]
            string GetSet_VFI_AddInInfo2 { [System.Runtime.InteropServices.DispId(106)] get; [System.Runtime.InteropServices.DispId(106)] set; }
            [System.Runtime.InteropServices.DispId(107)]
            string GetSet_VFI_AddInInfo3 { [System.Runtime.InteropServices.DispId(107)] get; [System.Runtime.InteropServices.DispId(107)] set; }
            [System.Runtime.InteropServices.DispId(108)]
            string GetSet_VFI_AddInInfo4 { [System.Runtime.InteropServices.DispId(108)] get; [System.Runtime.InteropServices.DispId(108)] set; }
            [System.Runtime.InteropServices.DispId(109)]
            string GetSet_VFI_AddInInfo5 { [System.Runtime.InteropServices.DispId(109)] get; [System.Runtime.InteropServices.DispId(109)] set; }
            /// <summary>
            /// Only `AddInfo1` to `AddInfo10` are exposed. `clsMembers` also holds `VFI_AddInfo11`
            /// to `VFI_AddInfo20`, which no property in this interface reaches.
            /// </summary>
            [System.Runtime.InteropServices.DispId(110)]
            string GetSet_VFI_AddInfo1 { [System.Runtime.InteropServices.DispId(110)] get; }
            [System.Runtime.InteropServices.DispId(111)]
            string GetSet_VFI_AddInfo2 { [System.Runtime.InteropServices.DispId(111)] get; }
            [System.Runtime.InteropServices.DispId(112)]
            string GetSet_VFI_AddInfo3 { [System.Runtime.InteropServices.DispId(112)] get; }
            [System.Runtime.InteropServices.DispId(113)]
            string GetSet_VFI_AddInfo4 { [System.Runtime.InteropServices.DispId(113)] get; }
            [System.Runtime.InteropServices.DispId(114)]
            string GetSet_VFI_AddInfo5 { [System.Runtime.InteropServices.DispId(114)] get; }
            [System.Runtime.InteropServices.DispId(115)]
            string GetSet_VFI_AddInfo6 { [System.Runtime.InteropServices.DispId(115)] get; }
            [System.Runtime.InteropServices.DispId(116)]
            string GetSet_VFI_AddInfo7 { [System.Runtime.InteropServices.DispId(116)] get; }
            [System.Runtime.InteropServices.DispId(117)]
            string GetSet_VFI_AddInfo8 { [System.Runtime.InteropServices.DispId(117)] get; }
            [System.Runtime.InteropServices.DispId(118)]
            string GetSet_VFI_AddInfo9 { [System.Runtime.InteropServices.DispId(118)] get; }
            [System.Runtime.InteropServices.DispId(119)]
            string GetSet_VFI_AddInfo10 { [System.Runtime.InteropServices.DispId(119)] get; }
            /// <summary>
            /// `GetSet_VFI_VASRefId` is settable and matches the `VASRefId` argument of
            /// `VFI_GetAuth_Xml`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(120)]
            string GetSet_VFI_VASRefId { [System.Runtime.InteropServices.DispId(120)] get; [System.Runtime.InteropServices.DispId(120)] set; }
            [System.Runtime.InteropServices.DispId(121)]
            string GetSet_VFI_QRVoucherNo { [System.Runtime.InteropServices.DispId(121)] get; }
            /// <summary>
            /// A read-only string exposing the value held in `clsMembers.VFI_XmlRespData`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(122)]
            string GetSet_VFI_XmlRespData { [System.Runtime.InteropServices.DispId(122)] get; }
            [System.Runtime.InteropServices.DispId(123)]
            string GetSet_VFI_MerchantName { [System.Runtime.InteropServices.DispId(123)] get; }
            [System.Runtime.InteropServices.DispId(124)]
            string GetSet_VFI_Address1 { [System.Runtime.InteropServices.DispId(124)] get; }
            [System.Runtime.InteropServices.DispId(125)]
            string GetSet_VFI_Address2 { [System.Runtime.InteropServices.DispId(125)] get; }
            [System.Runtime.InteropServices.DispId(126)]
            string GetSet_VFI_Address3 { [System.Runtime.InteropServices.DispId(126)] get; }
            [System.Runtime.InteropServices.DispId(127)]
            string GetSet_VFI_POSApplicationVersion { [System.Runtime.InteropServices.DispId(127)] get; }
            /// <summary>
            /// The two order-number properties are both readable and writable, unlike the merchant
            /// name, address and version properties just above.
            /// </summary>
            [System.Runtime.InteropServices.DispId(128)]
            string GetSet_VFI_PaybyMerchantOrderNo { [System.Runtime.InteropServices.DispId(128)] get; [System.Runtime.InteropServices.DispId(128)] set; }
            [System.Runtime.InteropServices.DispId(129)]
            string GetSet_VFI_PaybyOrderNo { [System.Runtime.InteropServices.DispId(129)] get; [System.Runtime.InteropServices.DispId(129)] set; }
           

            /// <summary>
            /// `VFI_AboutDll`, `VFI_DllPath` and `VFI_DllVersion` return strings and take no
            /// arguments.
            /// </summary>
            [System.Runtime.InteropServices.DispId(130)]
            string VFI_AboutDll();

            [System.Runtime.InteropServices.DispId(131)]
            string VFI_DllPath();

            [System.Runtime.InteropServices.DispId(132)]
            string VFI_DllVersion();

            /// <summary>
            /// Exposed with its own DispId so late-bound COM clients, which do not use .NET
            /// disposal patterns, can release the object's resources explicitly.
            /// </summary>
            [System.Runtime.InteropServices.DispId(133)]
            void Dispose();

            /// <summary>
            /// The blank line does not detach the attribute; DispId 134 still applies to
            /// `InitializePort`, which pairs with `DeinitializePort`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(134)]

            bool InitializePort();

            [System.Runtime.InteropServices.DispId(135)]
            bool DeinitializePort();


            //==================================JSON=======================


            [System.Runtime.InteropServices.DispId(136)]
            string VFI_GetAuth_Json(string TransType, string TerminalID, string Amount, string ECRRcptNum, string RetRefNo);

            /// <summary>
            /// The second JSON `VFI_GetAuth_Json` overload. Unlike the `bool` methods above, the
            /// JSON calls return the result as a string.
            /// </summary>
            [System.Runtime.InteropServices.DispId(137)]
            string VFI_GetAuth_Json(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo);

            /// <summary>
            /// No ref outputs appear in the JSON calls; everything the caller receives is in the
            /// returned string.
            /// </summary>
            [System.Runtime.InteropServices.DispId(138)]
            string VFI_VoidTrans_Json(string TerminalID, string Amount, string VoidRcptNum, string ECRRcptNum);

            [System.Runtime.InteropServices.DispId(139)]
            string VFI_Settle_Json(string TerminalID);

            [System.Runtime.InteropServices.DispId(140)]
            string VFI_Report_Json(string TerminalID, string ReportType);

            [System.Runtime.InteropServices.DispId(141)]
            string VFI_Status_Json(string TerminalID);


            [System.Runtime.InteropServices.DispId(142)]
            string VFI_TxnStatus_Json(string TerminalId, string ECRRcptNum);


            /// <summary>
            /// The one JSON-section member that returns a `bool` instead of a string.
            /// </summary>
            [System.Runtime.InteropServices.DispId(143)]
            bool VFI_TxnCancel_Json(string TerminalId, string ECRRcptNum);


            [System.Runtime.InteropServices.DispId(144)]
            string VFI_KeyLogOn_Json(string TerminalID);

            [System.Runtime.InteropServices.DispId(145)]
            string VFI_GetTidMid_Json(string TerminalID);

            //==================================XML=======================

            [System.Runtime.InteropServices.DispId(146)]
            string VFI_GetAuth_Xml(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo, string VoucherNo, string Surcharge, string VASRefId);


            /// <summary>
            /// A refund call appears only in XML form. It takes `TransType` like `VFI_GetAuth_Xml`
            /// but omits the tip, completion amount, voucher, surcharge and `VASRefId` arguments.
            /// </summary>
            [System.Runtime.InteropServices.DispId(147)]
            string VFI_Refund_Xml(string TransType, string TerminalID, string Amount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo);

            [System.Runtime.InteropServices.DispId(148)]
            string VFI_VoidTrans_Xml(string TerminalID, string Amount, string VoidReceiptNum, string ECRRcptNum);

            [System.Runtime.InteropServices.DispId(149)]
            string VFI_Settle_Xml(string TerminalID);

            [System.Runtime.InteropServices.DispId(150)]
            string VFI_Report_Xml(string TerminalID, string ReportType);

            /// <summary>
            /// `VFI_Report_Xml`, `VFI_SummaryReport_Xml` and `VFI_DetailReport_Xml` share one
            /// signature and are told apart only by name and DispId.
            /// </summary>
            [System.Runtime.InteropServices.DispId(151)]
            string VFI_SummaryReport_Xml(string TerminalID, string ReportType);

            [System.Runtime.InteropServices.DispId(152)]
            string VFI_DetailReport_Xml(string TerminalID, string ReportType);

            [System.Runtime.InteropServices.DispId(153)]
            string VFI_TxnStatus_Xml(string TerminalID, string ECRRcptNum);

            [System.Runtime.InteropServices.DispId(154)]
            string VFI_GetReprint_Xml(string TerminalId, string MessNum);


            /// <summary>
            /// XML forms of DispIds 43–46, with the same by-value `RespCode` input, returning a
            /// string instead of a bool.
            /// </summary>
            [System.Runtime.InteropServices.DispId(155)]
            string VFI_SelectedDCCOffer_Xml(string TerminalId, string RespCode, string DCC_OptIn);
            [System.Runtime.InteropServices.DispId(156)]
            string VFI_SelectEPPOffer_Xml(string TerminalId, string RespCode, string EPP_TenorIndex);
            [System.Runtime.InteropServices.DispId(157)]
            string VFI_ConfirmEPPOffer_Xml(string TerminalId, string RespCode, string EPP_Confirmation);
            [System.Runtime.InteropServices.DispId(158)]
            string VFI_EPPMerchantInvoice_Xml(string TerminalId, string RespCode, string EPPMerchantInvoiceNo);
            [System.Runtime.InteropServices.DispId(159)]
            string VFI_GetTerminalInfo_Xml(string TerminalId);

            [System.Runtime.InteropServices.DispId(160)]
            string getCurrentInstruction_Xml();

            [System.Runtime.InteropServices.DispId(161)]
            string VFI_Status_Xml(string TerminalId);

            [System.Runtime.InteropServices.DispId(162)]
            string VFI_KeyLogOn_Xml(string TerminalId);

            /// <summary>
            /// Accepts a whole `clsMembers` instance instead of separate strings, and returns only
            /// a bool.
            /// </summary>
            [System.Runtime.InteropServices.DispId(163)]
            bool VFI_TxnCancel(clsMembers clsMem);
        }
        /// <summary>
        /// Has the same single-string signature as the one member of `__ComLANTEREX`, so a handler
        /// of this type can carry that callback.
        /// </summary>
        public delegate void getPOSCurrentInstructionEventHandler(string strCurrentInstruction);
        /// <summary>
        /// Declared `InterfaceIsIDispatch`, so it has no vtable form for COM clients; every call
        /// goes through IDispatch using the DispId below.
        /// </summary>
        [System.Runtime.InteropServices.Guid("3ecee5fc-c913-454c-83ab-d2aa91308b32")]
        [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
        [System.Runtime.InteropServices.ComVisible(true)]
        public interface __ComLANTEREX
        {
            /// <summary>
            /// DispIds are scoped per interface, so this `1` is unrelated to `Install`'s DispId 1
            /// in `_ComLANTEREX`.
            /// </summary>
            [System.Runtime.InteropServices.DispId(1)]
            void getPOSCurrentInstruction(string strCurrentInstruction);

        }
    }
    /// <summary>
    /// A plain data holder of public fields with no validation or logic. Every value except
    /// `Result` is a string, including counts, amounts and dates.
    /// </summary>
    public class clsMembers
    {
        #region "Auth Members"

        /// <summary>
        /// Most fields here match a `GetSet_` property in the interface by name after the prefix.
        /// Some do not, such as `VFI_Epp_Optin`, `VFI_TxnDateTime`, `VFI_PTID` and `VFI_TslNo`.
        /// </summary>
        public string VFI_ECRRcptNum;
        public string VFI_TransType;
        public string VFI_Amount;
        public string VFI_TIPAmount;
        public string VFI_PreauthComplAmount;
        public string VFI_CardNum;
        public string VFI_Expiry;
        public string VFI_CHName;
        public string VFI_CHVerification;
        public string VFI_CardSchemeName;
        public string VFI_TID;
        public string VFI_MID;
        public string VFI_MessNum;
        public string VFI_Batch;
        public string VFI_AuthMode;
        public string VFI_TransSource;
        public string VFI_ApprovalCode;
        public string VFI_VoidReceiptNum;
        public string VFI_DateTime;
        public string VFI_RespCode;
        public string VFI_RespMess;
        public string VFI_EMV_TSI;
        public string VFI_EMV_AC;
        public string VFI_EMV_Label;
        public string VFI_EMV_AID;
        public string VFI_EMV_TVR;
        public string VFI_DBCount;
        public string VFI_CRCount;
        public string VFI_DBAmount;
        public string VFI_CRAmount;
        public string VFI_ReportType;
        public string VFI_AdditionalInfo;
        public string VFI_RetRefNo;
        public string VFI_CompAmount;
        public string VFI_CashAmount;
        public string VFI_OrgionalRcptNum;
        public string VFI_Epp_Tenor;
        public string VFI_Epp_Invoice;
        public string VFI_Epp_Optin;
        public string VFI_EMV_CID;
        public string VFI_ExchRate;
        public string VFI_PYCAmount;
        public string VFI_MarkUp;
        public string VFI_PYCCurr;
        public string VFI_PYCCurrName;
        public string VFI_OptOut;
        public string VFI_QPSVeps;
        public string VFI_TxnDateTime;
        public string VFI_PTID;
        public string VFI_TslNo;
        /// <summary>
        /// The only non-string field; the constructor sets it to false.
        /// </summary>
        public bool Result;

        public string VFI_RedeemedPoints;
        public string VFI_RedeemedAmount;
        public string VFI_VoucherNo;
        public string VFI_CouponMessage;
        public string VFI_Surcharge;

        /// <summary>
        /// `VFI_AddInfo1` to `VFI_AddInfo10` correspond to the ten read-only `GetSet_VFI_AddInfo`
        /// properties.
        /// </summary>
        public string VFI_AddInfo1;
        public string VFI_AddInfo2;
        public string VFI_AddInfo3;
        public string VFI_AddInfo4;
        public string VFI_AddInfo5;
        public string VFI_AddInfo6;
        public string VFI_AddInfo7;
        public string VFI_AddInfo8;
        public string VFI_AddInfo9;
        public string VFI_AddInfo10;


        /// <summary>
        /// Five `AddInInfo` inputs, matching the settable `GetSet_VFI_AddInInfo1` to
        /// `GetSet_VFI_AddInInfo5` properties and the fifteen-argument `VFI_GetAuth` arguments.
        /// </summary>
        public string VFI_AddInInfo1;
        public string VFI_AddInInfo2;
        public string VFI_AddInInfo3;
        public string VFI_AddInInfo4;
        public string VFI_AddInInfo5;
       
        public string VFI_QRVoucherNo;
        public string VFI_VASRefId;

        /// <summary>
        /// None of the fields from `VFI_DCC_OptIn` to `VFI_DomesticCurr`, apart from
        /// `VFI_XmlRespData`, has a `GetSet_` property in the interface.
        /// </summary>
        public string VFI_DCC_OptIn;
        public string VFI_EPP_TenorIndex;
        public string VFI_EPPMerchantInvoiceNo;
        public string VFI_XmlRespData;
        public string VFI_Loyalty;
        public string VFI_VoidFlag;
        public string VFI_FailureCode;
        public string VFI_FailureMessage;
        public string VFI_DomesticCurr;
        public string VFI_MerchantName;
        public string VFI_Address1;
        public string VFI_Address2;
        public string VFI_Address3;
        public string VFI_POSApplicationVersion;

        /// <summary>
        /// `VFI_AddInfo11` to `VFI_AddInfo20` extend the numbered series beyond the ten exposed as
        /// interface properties.
        /// </summary>
        public string VFI_AddInfo11;
        public string VFI_AddInfo12;
        public string VFI_AddInfo13;
        public string VFI_AddInfo14;
        public string VFI_AddInfo15;
        public string VFI_AddInfo16;
        public string VFI_AddInfo17;
        public string VFI_AddInfo18;
        public string VFI_AddInfo19;
        public string VFI_AddInfo20;

        public string VFI_PaybyMerchantOrderNo;
        public string VFI_PaybyOrderNo;
        #endregion
        /// <summary>
        /// Only four members are initialised. Every other string field starts as null, so readers
        /// must treat null and "" as different; for example, `VFI_TslNo` begins as "" while
        /// `VFI_PTID` begins as null.
        /// </summary>
        public clsMembers()
        {
            VFI_TxnDateTime = "";
            VFI_TslNo = "";
            Result = false;
            // The only field given a non-empty default. A new instance reports "AED" here until a
            // caller overwrites it.
            VFI_DomesticCurr = "AED";
        }
    }
}
