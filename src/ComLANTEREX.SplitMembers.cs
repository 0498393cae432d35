/*
 * Copies the fields of a reply that has already been split into a string array into a clsMembers
 * object, with one method for each kind of reply. Each Split method skips element 0 and walks the
 * array with a running index, taking elements in a fixed order. Void, settle, report and card
 * replies end with a MAC element. VerifyMAC checks it using the TID read from the reply and the
 * TxnDateTime and TslNo already on clsMem, which these methods never set. Any exception sets
 * response code "99" with the exception text, while other failures return false and leave the
 * codes as read. SplitImdRpt instead appends a chunk of report data and sends a reply over the
 * socket.
 */
using System;
using System.Net.Sockets;
using Microsoft.VisualBasic.CompilerServices;

namespace LANTEREX
{
	public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
	{
		/// <summary>
		/// Elements 1 to 25 are copied in order and element 26 is the MAC, so a reply of fewer than
		/// 27 elements throws and ends in the "99" path. When the MAC check fails, the method
		/// returns false and keeps the response code and message as read from the reply.
		/// </summary>
		private bool SplitVoidData(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				clsMem.VFI_RespCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RespMess = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TransType = TFields[iIndex];
				iIndex++;
				clsMem.VFI_ECRRcptNum = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Amount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CardNum = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Expiry = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CHName = TFields[iIndex];
				iIndex++;
				clsMem.VFI_MessNum = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CardSchemeName = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TransSource = TFields[iIndex];
				iIndex++;
				clsMem.VFI_AuthMode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CHVerification = TFields[iIndex];
				iIndex++;
				clsMem.VFI_ApprovalCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_DateTime = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_Label = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_AID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_TVR = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_TSI = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_AC = TFields[iIndex];
				iIndex++;
				clsMem.VFI_AdditionalInfo = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Batch = TFields[iIndex];
				iIndex++;
				clsMem.VFI_MID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RetRefNo = TFields[iIndex];
				iIndex++;
				// TxnDateTime and TslNo are read from clsMem as they stand, so they must already
				// hold this exchange's values before the call.
				if (!this.VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, TFields[iIndex]))
				{
					return false;
				}
				iIndex++;
				// These are emptied so that a reply without the optional block leaves them blank
				// rather than holding values from before the call. The coupon message and AddInfo
				// fields are not emptied and keep any earlier values when the reply is too short.
				clsMem.VFI_ExchRate = "";
				clsMem.VFI_PYCAmount = "";
				clsMem.VFI_MarkUp = "";
				clsMem.VFI_PYCCurr = "";
				clsMem.VFI_PYCCurrName = "";
				clsMem.VFI_OptOut = "";
				clsMem.VFI_QPSVeps = "";
				clsMem.VFI_CashAmount = "";
				clsMem.VFI_EMV_CID = "";
				// The 9 optional fields are read only when at least 10 remain. After the MAC,
				// iIndex is 27, so the reply needs 37 or more elements, and fields 27 to 35 are
				// taken.
				if (TFields.Length > iIndex + 9)
				{
					clsMem.VFI_ExchRate = TFields[iIndex];
					iIndex++;
					clsMem.VFI_PYCAmount = TFields[iIndex];
					iIndex++;
					clsMem.VFI_MarkUp = TFields[iIndex];
					iIndex++;
					clsMem.VFI_PYCCurr = TFields[iIndex];
					iIndex++;
					clsMem.VFI_PYCCurrName = TFields[iIndex];
					iIndex++;
					clsMem.VFI_OptOut = TFields[iIndex];
					iIndex++;
					clsMem.VFI_QPSVeps = TFields[iIndex];
					iIndex++;
					clsMem.VFI_CashAmount = TFields[iIndex];
					iIndex++;
					clsMem.VFI_EMV_CID = TFields[iIndex];
					iIndex++;
				}
				// Each later field is taken only while at least two elements remain from iIndex,
				// so the final element is never read. With the full optional block, the coupon
				// needs 38 elements and AddInfo10 needs 48. If the block was skipped, reading
				// starts at 27 instead: a 30-element reply gives element 27 to the coupon message
				// and 28 to AddInfo1, leaving 29 unread.
				if (TFields.Length > iIndex + 1)
				{
					clsMem.VFI_CouponMessage = TFields[iIndex];
					iIndex++;
					// Any exception from the replace is ignored, and the coupon text stays as
					// received.
					try
					{
						clsMem.VFI_CouponMessage = clsMem.VFI_CouponMessage.Replace(this.FieldFs, this.MessageFs);
					}
					catch (Exception)
					{
					}
					if (TFields.Length > iIndex + 1)
					{
						clsMem.VFI_AddInfo1 = TFields[iIndex];
						iIndex++;
						if (TFields.Length > iIndex + 1)
						{
							clsMem.VFI_AddInfo2 = TFields[iIndex];
							iIndex++;
							if (TFields.Length > iIndex + 1)
							{
								clsMem.VFI_AddInfo3 = TFields[iIndex];
								iIndex++;
								if (TFields.Length > iIndex + 1)
								{
									clsMem.VFI_AddInfo4 = TFields[iIndex];
									iIndex++;
									if (TFields.Length > iIndex + 1)
									{
										clsMem.VFI_AddInfo5 = TFields[iIndex];
										iIndex++;
										if (TFields.Length > iIndex + 1)
										{
											clsMem.VFI_AddInfo6 = TFields[iIndex];
											iIndex++;
											if (TFields.Length > iIndex + 1)
											{
												clsMem.VFI_AddInfo7 = TFields[iIndex];
												iIndex++;
												if (TFields.Length > iIndex + 1)
												{
													clsMem.VFI_AddInfo8 = TFields[iIndex];
													iIndex++;
													if (TFields.Length > iIndex + 1)
													{
														clsMem.VFI_AddInfo9 = TFields[iIndex];
														iIndex++;
														if (TFields.Length > iIndex + 1)
														{
															clsMem.VFI_AddInfo10 = TFields[iIndex];
															iIndex++;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				// This is reached most often through an index past the end of a short reply. The
				// trace uses whatever TID clsMem holds at that moment, which may not yet come from
				// this reply.
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// Elements 1 to 10 are copied and element 11 is the MAC, so at least 12 elements are
		/// needed to avoid the "99" path.
		/// </summary>
		private bool SplitSettleData(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				clsMem.VFI_RespCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RespMess = TFields[iIndex];
				iIndex++;
				clsMem.VFI_DBCount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CRCount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_DBAmount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CRAmount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Batch = TFields[iIndex];
				iIndex++;
				clsMem.VFI_MID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RetRefNo = TFields[iIndex];
				iIndex++;
				if (!this.VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, TFields[iIndex]))
				{
					return false;
				}
				iIndex++;
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// This uses the same layout as SplitSettleData: elements 1 to 10 are copied and the MAC is
		/// element 11.
		/// </summary>
		private bool SplitReportData(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				clsMem.VFI_RespCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RespMess = TFields[iIndex];
				iIndex++;
				clsMem.VFI_DBCount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CRCount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_DBAmount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CRAmount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Batch = TFields[iIndex];
				iIndex++;
				clsMem.VFI_MID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RetRefNo = TFields[iIndex];
				iIndex++;
				if (!this.VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, TFields[iIndex]))
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// Element 3 holds the encrypted card number and expiry, 4 the cardholder name, 5 the check
		/// value and 6 the MAC, so at least 7 elements are needed. The decryption, MAC and content
		/// checks return false without setting "99".
		/// </summary>
		private bool SplitCardData(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			string cardNumExpiry = "";
			try
			{
				clsMem.VFI_RespCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RespMess = TFields[iIndex];
				iIndex++;
				// The key comes from SessionKey on TslNo, passed through ByteToBytestr. The steps
				// below expect the result to be the card number, a 'D', the expiry and possibly
				// trailing 'F' characters.
				cardNumExpiry = this.InvTripleDES("", TFields[iIndex], this.ByteToBytestr(this.SessionKey(clsMem.VFI_TslNo)));
				iIndex++;
				// CompareString treats null as equal to an empty string, so both a null and an
				// empty result are traced as a decryption error here.
				if (Operators.CompareString(cardNumExpiry, "", false) == 0)
				{
					this.Trace("Dec Err ", clsMem.VFI_TID);
					return false;
				}
				// Every trailing 'F' is removed: "1234567890123456D2512FF" becomes
				// "1234567890123456D2512".
				cardNumExpiry = cardNumExpiry.TrimEnd(new char[]
				{
					'F'
				});
				// The card number is everything before the first 'D', and the expiry everything
				// after it. The example above gives "1234567890123456" and "2512". If there is no
				// 'D', IndexOf returns -1 and Substring throws, which ends in the "99" path.
				int separator = cardNumExpiry.IndexOf("D");
				clsMem.VFI_CardNum = cardNumExpiry.Substring(0, separator);
				clsMem.VFI_Expiry = cardNumExpiry.Substring(separator + 1);
				clsMem.VFI_CHName = TFields[iIndex];
				iIndex++;
				// The field after the cardholder name is kept in cardNumExpiry and must equal the
				// last four digits of the card number below.
				cardNumExpiry = TFields[iIndex];
				iIndex++;
				// The card number and expiry are already stored on clsMem at this point, so they
				// stay set when the MAC check fails.
				if (!this.VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, TFields[iIndex]))
				{
					return false;
				}
				if (Operators.CompareString(clsMem.VFI_CardNum, "", false) == 0)
				{
					return false;
				}
				if (Operators.CompareString(clsMem.VFI_Expiry, "", false) == 0)
				{
					return false;
				}
				// For card "1234567890123456" the check field must be "3456". A card number of one
				// to three characters makes Substring throw, which ends in "99". An empty one was
				// already rejected above.
				if (Operators.CompareString(cardNumExpiry, clsMem.VFI_CardNum.Substring(clsMem.VFI_CardNum.Length - 4, 4), false) != 0)
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// Up to ten elements from index 1 are copied into AddInfo1 to AddInfo10, each only while
		/// two or more elements remain. A 4-element array sets AddInfo1 from element 1 and AddInfo2
		/// from element 2, and leaves element 3 unread. All ten need 12 elements, and fields not
		/// reached keep their earlier values. No response code is read.
		/// </summary>
		private bool SplitDCCSelection(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				if (TFields.Length > iIndex + 1)
				{
					clsMem.VFI_AddInfo1 = TFields[iIndex];
					iIndex++;
					if (TFields.Length > iIndex + 1)
					{
						clsMem.VFI_AddInfo2 = TFields[iIndex];
						iIndex++;
						if (TFields.Length > iIndex + 1)
						{
							clsMem.VFI_AddInfo3 = TFields[iIndex];
							iIndex++;
							if (TFields.Length > iIndex + 1)
							{
								clsMem.VFI_AddInfo4 = TFields[iIndex];
								iIndex++;
								if (TFields.Length > iIndex + 1)
								{
									clsMem.VFI_AddInfo5 = TFields[iIndex];
									iIndex++;
									if (TFields.Length > iIndex + 1)
									{
										clsMem.VFI_AddInfo6 = TFields[iIndex];
										iIndex++;
										if (TFields.Length > iIndex + 1)
										{
											clsMem.VFI_AddInfo7 = TFields[iIndex];
											iIndex++;
											if (TFields.Length > iIndex + 1)
											{
												clsMem.VFI_AddInfo8 = TFields[iIndex];
												iIndex++;
												if (TFields.Length > iIndex + 1)
												{
													clsMem.VFI_AddInfo9 = TFields[iIndex];
													iIndex++;
													if (TFields.Length > iIndex + 1)
													{
														clsMem.VFI_AddInfo10 = TFields[iIndex];
														iIndex++;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				// Every index is guarded by a length check, so this path is reached mainly when
				// TFields is null.
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// This handles the array exactly as SplitDCCSelection does: up to ten AddInfo fields from
		/// index 1, with the last element left unread.
		/// </summary>
		private bool SplitEppSelection(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				if (TFields.Length > iIndex + 1)
				{
					clsMem.VFI_AddInfo1 = TFields[iIndex];
					iIndex++;
					if (TFields.Length > iIndex + 1)
					{
						clsMem.VFI_AddInfo2 = TFields[iIndex];
						iIndex++;
						if (TFields.Length > iIndex + 1)
						{
							clsMem.VFI_AddInfo3 = TFields[iIndex];
							iIndex++;
							if (TFields.Length > iIndex + 1)
							{
								clsMem.VFI_AddInfo4 = TFields[iIndex];
								iIndex++;
								if (TFields.Length > iIndex + 1)
								{
									clsMem.VFI_AddInfo5 = TFields[iIndex];
									iIndex++;
									if (TFields.Length > iIndex + 1)
									{
										clsMem.VFI_AddInfo6 = TFields[iIndex];
										iIndex++;
										if (TFields.Length > iIndex + 1)
										{
											clsMem.VFI_AddInfo7 = TFields[iIndex];
											iIndex++;
											if (TFields.Length > iIndex + 1)
											{
												clsMem.VFI_AddInfo8 = TFields[iIndex];
												iIndex++;
												if (TFields.Length > iIndex + 1)
												{
													clsMem.VFI_AddInfo9 = TFields[iIndex];
													iIndex++;
													if (TFields.Length > iIndex + 1)
													{
														clsMem.VFI_AddInfo10 = TFields[iIndex];
														iIndex++;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// This uses the same AddInfo copying as SplitDCCSelection, with the same length
		/// thresholds.
		/// </summary>
		private bool SplitEppConfirm(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				if (TFields.Length > iIndex + 1)
				{
					clsMem.VFI_AddInfo1 = TFields[iIndex];
					iIndex++;
					if (TFields.Length > iIndex + 1)
					{
						clsMem.VFI_AddInfo2 = TFields[iIndex];
						iIndex++;
						if (TFields.Length > iIndex + 1)
						{
							clsMem.VFI_AddInfo3 = TFields[iIndex];
							iIndex++;
							if (TFields.Length > iIndex + 1)
							{
								clsMem.VFI_AddInfo4 = TFields[iIndex];
								iIndex++;
								if (TFields.Length > iIndex + 1)
								{
									clsMem.VFI_AddInfo5 = TFields[iIndex];
									iIndex++;
									if (TFields.Length > iIndex + 1)
									{
										clsMem.VFI_AddInfo6 = TFields[iIndex];
										iIndex++;
										if (TFields.Length > iIndex + 1)
										{
											clsMem.VFI_AddInfo7 = TFields[iIndex];
											iIndex++;
											if (TFields.Length > iIndex + 1)
											{
												clsMem.VFI_AddInfo8 = TFields[iIndex];
												iIndex++;
												if (TFields.Length > iIndex + 1)
												{
													clsMem.VFI_AddInfo9 = TFields[iIndex];
													iIndex++;
													if (TFields.Length > iIndex + 1)
													{
														clsMem.VFI_AddInfo10 = TFields[iIndex];
														iIndex++;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// This uses the same AddInfo copying as SplitDCCSelection, with the same length
		/// thresholds.
		/// </summary>
		private bool SplitEppInvoiceNo(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				if (TFields.Length > iIndex + 1)
				{
					clsMem.VFI_AddInfo1 = TFields[iIndex];
					iIndex++;
					if (TFields.Length > iIndex + 1)
					{
						clsMem.VFI_AddInfo2 = TFields[iIndex];
						iIndex++;
						if (TFields.Length > iIndex + 1)
						{
							clsMem.VFI_AddInfo3 = TFields[iIndex];
							iIndex++;
							if (TFields.Length > iIndex + 1)
							{
								clsMem.VFI_AddInfo4 = TFields[iIndex];
								iIndex++;
								if (TFields.Length > iIndex + 1)
								{
									clsMem.VFI_AddInfo5 = TFields[iIndex];
									iIndex++;
									if (TFields.Length > iIndex + 1)
									{
										clsMem.VFI_AddInfo6 = TFields[iIndex];
										iIndex++;
										if (TFields.Length > iIndex + 1)
										{
											clsMem.VFI_AddInfo7 = TFields[iIndex];
											iIndex++;
											if (TFields.Length > iIndex + 1)
											{
												clsMem.VFI_AddInfo8 = TFields[iIndex];
												iIndex++;
												if (TFields.Length > iIndex + 1)
												{
													clsMem.VFI_AddInfo9 = TFields[iIndex];
													iIndex++;
													if (TFields.Length > iIndex + 1)
													{
														clsMem.VFI_AddInfo10 = TFields[iIndex];
														iIndex++;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// The order follows the void reply, but there is no response message, no additional info
		/// and no MAC check. Elements 1 to 23 are copied, so at least 24 elements are needed to
		/// avoid the "99" path.
		/// </summary>
		private bool SplitReprint(string[] TFields, ref clsMembers clsMem)
		{
			int iIndex = 1;
			try
			{
				clsMem.VFI_RespCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TransType = TFields[iIndex];
				iIndex++;
				clsMem.VFI_ECRRcptNum = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Amount = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CardNum = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Expiry = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CHName = TFields[iIndex];
				iIndex++;
				clsMem.VFI_MessNum = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CardSchemeName = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TransSource = TFields[iIndex];
				iIndex++;
				clsMem.VFI_AuthMode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_CHVerification = TFields[iIndex];
				iIndex++;
				clsMem.VFI_ApprovalCode = TFields[iIndex];
				iIndex++;
				clsMem.VFI_DateTime = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_Label = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_AID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_TVR = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_TSI = TFields[iIndex];
				iIndex++;
				clsMem.VFI_EMV_AC = TFields[iIndex];
				iIndex++;
				clsMem.VFI_TID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_Batch = TFields[iIndex];
				iIndex++;
				clsMem.VFI_MID = TFields[iIndex];
				iIndex++;
				clsMem.VFI_RetRefNo = TFields[iIndex];
				iIndex++;
				// Only these eleven fields are emptied. Loyalty, redeemed amount, void flag,
				// coupon message, QR voucher number and the AddInfo fields keep earlier values
				// when the reply omits them.
				clsMem.VFI_ExchRate = "";
				clsMem.VFI_PYCAmount = "";
				clsMem.VFI_MarkUp = "";
				clsMem.VFI_PYCCurr = "";
				clsMem.VFI_PYCCurrName = "";
				clsMem.VFI_OptOut = "";
				clsMem.VFI_QPSVeps = "";
				clsMem.VFI_CashAmount = "";
				clsMem.VFI_EMV_CID = "";
				clsMem.VFI_Epp_Tenor = "";
				clsMem.VFI_Epp_Invoice = "";
				// After the retrieval reference number, iIndex is 24. The 9 optional fields need at
				// least 34 elements.
				if (TFields.Length > iIndex + 9)
				{
					clsMem.VFI_ExchRate = TFields[iIndex];
					iIndex++;
					clsMem.VFI_PYCAmount = TFields[iIndex];
					iIndex++;
					clsMem.VFI_MarkUp = TFields[iIndex];
					iIndex++;
					clsMem.VFI_PYCCurr = TFields[iIndex];
					iIndex++;
					clsMem.VFI_PYCCurrName = TFields[iIndex];
					iIndex++;
					clsMem.VFI_OptOut = TFields[iIndex];
					iIndex++;
					clsMem.VFI_QPSVeps = TFields[iIndex];
					iIndex++;
					clsMem.VFI_CashAmount = TFields[iIndex];
					iIndex++;
					clsMem.VFI_EMV_CID = TFields[iIndex];
					iIndex++;
					// After the optional block iIndex is 33. The thresholds are: the Epp pair
					// needs 36 elements, the loyalty pair 38, the void flag 39, the coupon 40, the
					// QR voucher 41, AddInfo1 42 and AddInfo10 51. All of these are nested in the
					// optional block, so a reply under 34 elements sets none of them.
					if (TFields.Length > iIndex + 2)
					{
						clsMem.VFI_Epp_Tenor = TFields[iIndex];
						iIndex++;
						clsMem.VFI_Epp_Invoice = TFields[iIndex];
						iIndex++;
						if (TFields.Length > iIndex + 2)
						{
							clsMem.VFI_Loyalty = TFields[iIndex];
							iIndex++;
							clsMem.VFI_RedeemedAmount = TFields[iIndex];
							iIndex++;
							if (TFields.Length > iIndex + 1)
							{
								clsMem.VFI_VoidFlag = TFields[iIndex];
								iIndex++;
								if (TFields.Length > iIndex + 1)
								{
									clsMem.VFI_CouponMessage = TFields[iIndex];
									iIndex++;
									// Any exception from the replace is ignored, and the coupon
									// text stays as received.
									try
									{
										clsMem.VFI_CouponMessage = clsMem.VFI_CouponMessage.Replace(this.FieldFs, this.MessageFs);
									}
									catch (Exception)
									{
									}
									if (TFields.Length > iIndex + 1)
									{
										clsMem.VFI_QRVoucherNo = TFields[iIndex];
										iIndex++;
										if (TFields.Length > iIndex + 1)
										{
											clsMem.VFI_AddInfo1 = TFields[iIndex];
											iIndex++;
											if (TFields.Length > iIndex + 1)
											{
												clsMem.VFI_AddInfo2 = TFields[iIndex];
												iIndex++;
												if (TFields.Length > iIndex + 1)
												{
													clsMem.VFI_AddInfo3 = TFields[iIndex];
													iIndex++;
													if (TFields.Length > iIndex + 1)
													{
														clsMem.VFI_AddInfo4 = TFields[iIndex];
														iIndex++;
														if (TFields.Length > iIndex + 1)
														{
															clsMem.VFI_AddInfo5 = TFields[iIndex];
															iIndex++;
															if (TFields.Length > iIndex + 1)
															{
																clsMem.VFI_AddInfo6 = TFields[iIndex];
																iIndex++;
																if (TFields.Length > iIndex + 1)
																{
																	clsMem.VFI_AddInfo7 = TFields[iIndex];
																	iIndex++;
																	if (TFields.Length > iIndex + 1)
																	{
																		clsMem.VFI_AddInfo8 = TFields[iIndex];
																		iIndex++;
																		if (TFields.Length > iIndex + 1)
																		{
																			clsMem.VFI_AddInfo9 = TFields[iIndex];
																			iIndex++;
																			if (TFields.Length > iIndex + 1)
																			{
																				clsMem.VFI_AddInfo10 = TFields[iIndex];
																				iIndex++;
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// RespMess is not set by this method, so this tests the value clsMem already
				// holds, compared case-sensitively. With RespCode "00" and ApprovalCode "123456"
				// it becomes "00 APPROVAL 123456". A non-numeric RespCode throws in ToInteger,
				// which is ignored, and the message stays unchanged.
				try
				{
					if (Operators.CompareString(clsMem.VFI_RespMess, "System Error", false) == 0)
					{
						if (Conversions.ToInteger(clsMem.VFI_RespCode) == 0)
						{
							clsMem.VFI_RespMess = clsMem.VFI_RespCode + " APPROVAL " + clsMem.VFI_ApprovalCode;
						}
					}
				}
				catch (Exception)
				{
				}
				return true;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				return false;
			}
		}

		/// <summary>
		/// Each call appends strData to VFI_XmlRespData, so successive chunks build up the whole
		/// report on clsMem. The method then sends a reply and returns true only when SendReqPkt
		/// succeeds.
		/// </summary>
		private bool SplitImdRpt(ref Socket Tcp_Socket, string strData, string strSeqType, ref clsMembers clsMem)
		{
			bool flgAckSent = false;
			try
			{
				clsMem.VFI_XmlRespData = clsMem.VFI_XmlRespData + strData;
				// The reply is the report-file message type, a separator, "00" and a closing
				// separator.
				string request = MsgType.CVFI_Imd_RptFile + Conversions.ToString(this.MessageFs) + "00" + Conversions.ToString(this.MessageFs);
				if (!this.SendReqPkt(ref Tcp_Socket, request, ref clsMem, false))
				{
					// A failed send sets "Z7" and "Send Error", and the return value stays false.
					clsMem.VFI_RespCode = "Z7";
					clsMem.VFI_RespMess = "Send Error";
					this.Trace("Tcp_ImdRpt Exchange pos error.", clsMem.VFI_TID);
				}
				else
				{
					flgAckSent = true;
				}
			}
			catch (Exception ex)
			{
				// Unlike the other methods, an exception here is only traced: the response code is
				// not changed and the method returns false. Data already appended stays in
				// VFI_XmlRespData.
				this.Trace("ImdRpt error:" + ex.Message, clsMem.VFI_TID);
			}
			return flgAckSent;
		}
	}
}
