/*
 * Turns terminal response messages, already split into string arrays, into the VFI_ fields of
 * ComLANTEREX, with one method per response kind. Each method reads fixed positions from index 1
 * upward with a running index i, then fills up to ten optional AddInfo fields, and most of them
 * finish by checking the MAC. All results live in fields shared across the partial class, so each
 * call overwrites what the previous message left, and the caller reads the outcome there after a
 * true return. An out-of-range read or any other exception becomes response code "99" with the
 * exception text and a trace line. The two SplitImdRpt overloads instead append received data and
 * send a request packet over the serial port.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography;
using System.Management;
using System.Resources;
using System.Drawing;
using System.IO.Ports;

namespace LANTEREX 
{
	#region COM Codes Implementation and Interface

		public partial class ComLANTEREX
		{
			/// <summary>
			/// Maps a void response: 26 fixed fields at indexes 1 to 26, then an optional block,
			/// then the MAC check. Returns false when VerifyMAC fails or when any read throws; in
			/// both cases the fields already assigned keep their new values.
			/// </summary>
			private bool SplitVoidData(string[] TFields)
			{
				int i;

				try
				{
					i = 1;
					// Index 0 is never read by any method here; the first mapped element is always
					// at index 1.
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;
					VFI_TransType = TFields[i]; i++;
					VFI_ECRRcptNum = TFields[i]; i++;
					VFI_Amount = TFields[i]; i++;
					VFI_CardNum = TFields[i]; i++;
					VFI_Expiry = TFields[i]; i++;
					VFI_CHName = TFields[i]; i++;
					VFI_MessNum = TFields[i]; i++;
					VFI_CardSchemeName = TFields[i]; i++;
					VFI_TransSource = TFields[i]; i++;
					VFI_AuthMode = TFields[i]; i++;
					VFI_CHVerification = TFields[i]; i++;
					VFI_ApprovalCode = TFields[i]; i++;
					VFI_DateTime = TFields[i]; i++;
					VFI_EMV_Label = TFields[i]; i++;
					VFI_EMV_AID = TFields[i]; i++;
					VFI_EMV_TVR = TFields[i]; i++;
					VFI_EMV_TSI = TFields[i]; i++;
					VFI_EMV_AC = TFields[i]; i++;
					VFI_AdditionalInfo = TFields[i]; i++;
					VFI_TID = TFields[i]; i++;
					VFI_Batch = TFields[i]; i++;
					VFI_MID = TFields[i]; i++;
					VFI_RetRefNo = TFields[i]; i++;
					VFI_MAC = TFields[i]; i++;

					// All optional fields are cleared first, so values from an earlier, longer
					// message do not survive when this one is shorter.
					VFI_ExchRate = ""; VFI_PYCAmount = ""; VFI_MarkUp = ""; VFI_PYCCurr = "";
					VFI_PYCCurrName = ""; VFI_OptOut = ""; VFI_QPSVeps = "";
					VFI_CashAmount = ""; VFI_EMV_CID = ""; VFI_VASRefId = "";
					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					// The optional block is read only when at least ten elements remain from i, so
					// the nine reads below never take the last element. For example, after the MAC
					// i is 27, so this block needs a Length of 37 or more.
					if (TFields.Length > (i + 9))
					{
						VFI_ExchRate = TFields[i]; i++;
						VFI_PYCAmount = TFields[i]; i++;
						VFI_MarkUp = TFields[i]; i++;
						VFI_PYCCurr = TFields[i]; i++;
						VFI_PYCCurrName = TFields[i]; i++;
						VFI_OptOut = TFields[i]; i++;
						VFI_QPSVeps = TFields[i]; i++;
						VFI_CashAmount = TFields[i]; i++;
						VFI_EMV_CID = TFields[i]; i++;

						// After the nine reads above, i is 36, so VASRefId at index 36 needs a
						// Length of 38 or more. As in the optional block, every read from here on
						// leaves the last element unread.
						if (TFields.Length > (i + 1))
						{
							VFI_VASRefId = TFields[i]; i++;

							try
							{
								// Any FieldFs characters inside the value are swapped for
								// MessageFs; if this throws, the raw value read from the array
								// stays in place.
								VFI_VASRefId = VFI_VASRefId.Replace(Convert.ToString(FieldFs), Convert.ToString(MessageFs));
							}
							catch (Exception ex)
							{
								//on error continue using previously maintained string values
							}

							// Each nested level reads one more AddInfo only when an element
							// remains after it. Example: with Length 40, AddInfo1 (index 37) and
							// AddInfo2 (index 38) are read, and index 39 is left alone.
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo1 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo2 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo3 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo4 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo5 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo6 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo7 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo8 = TFields[i]; i++;
															if (TFields.Length > (i + 1))
															{
																VFI_AddInfo9 = TFields[i]; i++;
																if (TFields.Length > (i + 1))
																{
																	VFI_AddInfo10 = TFields[i]; i++;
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

					// The MAC check runs only after every field has been stored, so a false result
					// here leaves the parsed values in place; the response code is not changed on
					// this path.
					if (!VerifyMAC())
					{
						return false;
					}

					return true;

				}
				catch (Exception ex)
				{

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					// VFI_TID may still hold the value from a previous message, because the TID is
					// read late and a failure can come before it.
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return false;
				}

			}

			/// <summary>
			/// Maps a settlement response: ten fixed fields from index 1 to the MAC at index 11,
			/// then optional AddInfo fields from index 12. Example: with Length 14, only AddInfo1
			/// (index 12) is read, because each read needs an element after it.
			/// </summary>
			private bool SplitSettleData(string[] TFields)
			{
				int i;

				try
				{
					i = 1;
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;
					VFI_DBCount = TFields[i]; i++;
					VFI_CRCount = TFields[i]; i++;
					VFI_DBAmount = TFields[i]; i++;
					VFI_CRAmount = TFields[i]; i++;
					VFI_TID = TFields[i]; i++;
					VFI_Batch = TFields[i]; i++;
					VFI_MID = TFields[i]; i++;
					VFI_RetRefNo = TFields[i]; i++;
					VFI_MAC = TFields[i]; i++;

					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					if (TFields.Length > (i + 1))
					{
						VFI_AddInfo1 = TFields[i]; i++;
						if (TFields.Length > (i + 1))
						{
							VFI_AddInfo2 = TFields[i]; i++;
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo3 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo4 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo5 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo6 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo7 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo8 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo9 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo10 = TFields[i]; i++;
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

					// A MAC failure returns false without touching VFI_RespCode, so the caller
					// sees whatever code the terminal sent.
					if (!VerifyMAC())
					{
						return false;
					}

					return true;

				}
				catch (Exception ex)
				{

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return false;
				}

			}

			/// <summary>
			/// Uses the same layout as the settlement parser but without RetRefNo, so the MAC sits
			/// at index 10 and AddInfo starts at index 11.
			/// </summary>
			private bool SplitReportData(string[] TFields)
			{
				int i;

				try
				{
					i = 1;
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;
					VFI_DBCount = TFields[i]; i++;
					VFI_CRCount = TFields[i]; i++;
					VFI_DBAmount = TFields[i]; i++;
					VFI_CRAmount = TFields[i]; i++;
					VFI_TID = TFields[i]; i++;
					VFI_Batch = TFields[i]; i++;
					VFI_MID = TFields[i]; i++;
					VFI_MAC = TFields[i]; i++;

					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					if (TFields.Length > (i + 1))
					{
						VFI_AddInfo1 = TFields[i]; i++;
						if (TFields.Length > (i + 1))
						{
							VFI_AddInfo2 = TFields[i]; i++;
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo3 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo4 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo5 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo6 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo7 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo8 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo9 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo10 = TFields[i]; i++;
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


					if (!VerifyMAC())
					{
						return false;
					}

					return true;

				}
				catch (Exception ex)
				{

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return false;
				}

			}

			/// <summary>
			/// Maps a card-read response whose card number and expiry arrive encrypted in one field
			/// at index 3. The plain value is checked against the last four digits sent in clear at
			/// index 5 before the AddInfo fields (from index 7) and the MAC are processed.
			/// </summary>
			private bool SplitCardData(string[] TFields)
			{
				int i;

				string strCardNumExpiry = "";

				try
				{
					i = 1;
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;

					// The key comes from SessionKey(VFI_TslNo), so VFI_TslNo must already hold the
					// value for this exchange; an empty result is treated as a failed decryption.
					strCardNumExpiry = InvTripleDES("", TFields[i], ByteToBytestr(SessionKey(VFI_TslNo))); i++;
					if (strCardNumExpiry == "")
					{
						Trace("Dec Err ", VFI_TID);
						// Returns without setting a response code or clearing the AddInfo fields.
						return false;
					}

					// Trailing 'F' padding is dropped before the split. For example, "1234D2512FF"
					// gives a card number of "1234" and an expiry of "2512".
					strCardNumExpiry = strCardNumExpiry.TrimEnd('F');
					// With no 'D' in the value, IndexOf gives -1, Substring throws, and the outer
					// catch reports code "99".
					int iSeparator = strCardNumExpiry.IndexOf("D");
					VFI_CardNum = strCardNumExpiry.Substring(0, iSeparator);
					VFI_Expiry = strCardNumExpiry.Substring(iSeparator + 1);

					VFI_CHName = TFields[i]; i++;
					// The field after the cardholder name is kept only for the check below: it must
					// equal the last four card digits.
					strCardNumExpiry = TFields[i]; i++;
					VFI_MAC = TFields[i]; i++;

					// These three checks return false without setting a response code and before
					// the AddInfo fields are cleared, so those keep values from an earlier
					// message.
					if (VFI_CardNum == "")
						return false;

					if (VFI_Expiry == "")
						return false;

					// A card number shorter than four characters makes Substring throw, which ends
					// in the "99" path rather than a plain false.
					if (strCardNumExpiry != VFI_CardNum.Substring(VFI_CardNum.Length - 4, 4))
						return false;

					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					if (TFields.Length > (i + 1))
					{
						VFI_AddInfo1 = TFields[i]; i++;
						if (TFields.Length > (i + 1))
						{
							VFI_AddInfo2 = TFields[i]; i++;
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo3 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo4 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo5 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo6 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo7 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo8 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo9 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo10 = TFields[i]; i++;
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

					if (!VerifyMAC())
					{
						return false;
					}

					return true;

				}
				catch (Exception ex)
				{

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return false;
				}

			}

			//For getting TXN Status in PingPing case
			private bool SplitTxnStatus(string[] TFields)		//2F changes
			{
				// Maps a transaction status response: response code, message and MAC at indexes 1
				// to 3. Any further elements are ignored, and the AddInfo fields are left
				// untouched.
				int i;

				try
				{
					i = 1;
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;
					VFI_MAC = TFields[i]; i++;

					if (!VerifyMAC())
						return false;

					return true;

				}
				catch (Exception ex)
				{

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return false;
				}

			}

			//For Info 4W sms post frm platform 2.4.1.1.0
			private bool SplitTerminalInfo(string[] TFields)	//2F changes
			{
				// Maps a terminal information response: response code, message, batch and
				// additional info at indexes 1 to 4, with the MAC taken straight from index 5.
				// Unlike the other parsers, it checks the MAC before the AddInfo fields, so on a
				// mismatch those keep their old values.
				int i;
				bool retval = false;

				try
				{
					i = 1;
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;

					// VFI_TID, VFI_TxnDateTime and VFI_TslNo are not read from this message; the
					// MAC check below uses whatever values they already hold, and VFI_MAC is not
					// updated.
					VFI_Batch = TFields[i]; i++;
					VFI_AdditionalInfo = TFields[i]; i++;
					try
					{
						// FieldFs characters are replaced by MessageFs; if that throws, the value
						// read from the array is kept.
						VFI_AdditionalInfo = VFI_AdditionalInfo.Replace(Convert.ToString(FieldFs), Convert.ToString(MessageFs));
					}
					catch (Exception ex)
					{
						//on error continue using previously maintained string values
					}

					//calulate checksum should be using the receieved data
					if (!VerifyMAC(VFI_TID, VFI_TxnDateTime, VFI_TslNo, TFields[i]))
						//NOTE :  TFields[i] - packetized MAC
						return retval;
					else
						i++;

					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					// Once the MAC check passes, AddInfo fields start at index 6, so AddInfo1
					// needs a Length of 8 or more.
					if (TFields.Length > (i + 1))
					{
						VFI_AddInfo1 = TFields[i]; i++;
						if (TFields.Length > (i + 1))
						{
							VFI_AddInfo2 = TFields[i]; i++;
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo3 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo4 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo5 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo6 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo7 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo8 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo9 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo10 = TFields[i]; i++;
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

					// There is no second MAC check; true means the earlier check passed and every
					// read succeeded.
					return true;

				}
				catch (Exception ex)
				{

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return retval;
				}

			}

			//LogOn changed from original core ecr version
			private bool SplitLogOn(string[] TFields)
			{
				// Maps a logon response: response code and message at indexes 1 and 2, then
				// optional AddInfo fields from index 3. No MAC is checked, so true only means the
				// reads succeeded.
				int i;
				bool retval = false;

				try
				{
					i = 1;
					VFI_RespCode = TFields[i]; i++;
					VFI_RespMess = TFields[i]; i++;

					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					if (TFields.Length > (i + 1))
					{
						VFI_AddInfo1 = TFields[i]; i++;
						if (TFields.Length > (i + 1))
						{
							VFI_AddInfo2 = TFields[i]; i++;
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo3 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo4 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo5 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo6 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo7 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo8 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo9 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo10 = TFields[i]; i++;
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

					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return retval;
				}

			}

			/// <summary>
			/// Maps a TID and MID reply at indexes 1 and 2; the message carries no response code,
			/// so success values are set here.
			/// </summary>
			private bool SplitTidMid(string[] TFields)
			{
				int i;
				bool retval = false;

				try
				{
					i = 1;
					VFI_TID = TFields[i]; i++;
					VFI_MID = TFields[i]; i++;

					// These are set after the two reads, so a short array leaves the "99" code
					// from the catch instead.
					VFI_RespCode = "00";
					VFI_RespMess = "Success";

					VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
					VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

					// AddInfo fields start at index 3, so AddInfo1 needs a Length of 5 or more.
					if (TFields.Length > (i + 1))
					{
						VFI_AddInfo1 = TFields[i]; i++;
						if (TFields.Length > (i + 1))
						{
							VFI_AddInfo2 = TFields[i]; i++;
							if (TFields.Length > (i + 1))
							{
								VFI_AddInfo3 = TFields[i]; i++;
								if (TFields.Length > (i + 1))
								{
									VFI_AddInfo4 = TFields[i]; i++;
									if (TFields.Length > (i + 1))
									{
										VFI_AddInfo5 = TFields[i]; i++;
										if (TFields.Length > (i + 1))
										{
											VFI_AddInfo6 = TFields[i]; i++;
											if (TFields.Length > (i + 1))
											{
												VFI_AddInfo7 = TFields[i]; i++;
												if (TFields.Length > (i + 1))
												{
													VFI_AddInfo8 = TFields[i]; i++;
													if (TFields.Length > (i + 1))
													{
														VFI_AddInfo9 = TFields[i]; i++;
														if (TFields.Length > (i + 1))
														{
															VFI_AddInfo10 = TFields[i]; i++;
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
					//-----
					VFI_RespCode = "99"; VFI_RespMess = ex.Message;
					Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
					//-----
					return retval;
				}

			}

			//Image Print or Return Image Print Data
			private bool SplitImdRpt(ref SerialPort Serial_port, string strData, string strSeqType, ref clsMembers clsMem)	//2F changes
			{
				// Appends one block of received image report data to the caller's clsMembers and
				// sends a request packet built from MsgType.CVFI_Imd_RptFile and "00" between
				// MessageFs separators. strData is added before sending, so it is kept even when
				// the send fails.
				string reqpacket;
				bool retval = false;

				try
				{
					clsMem.VFI_XmlRespData += strData;

					reqpacket = MsgType.CVFI_Imd_RptFile + Convert.ToString(MessageFs) + "00" + Convert.ToString(MessageFs);
					if (!SendReqPkt(ref Serial_port, reqpacket, ref clsMem, false))
					{
						// The failure code and message go into this class's fields, not into
						// clsMem, while the trace uses clsMem.VFI_TID.
						VFI_RespCode = "Z7";
						VFI_RespMess = "Send Error";
						Trace("VFI_ImdRpt Exchange pos error.", clsMem.VFI_TID);
						return retval;
					}

					return true;
				}
				catch (Exception ex)
				{

				}

				// An exception falls through to here and returns false with no trace and no
				// response code.
				return retval;
			}

			//Image Print or Return Image Print Data
			private bool SplitImdRpt(ref SerialPort Serial_port, string strData, string strSeqType)	//2F changes
			{
				//NOTE: This is non-threadlock safe method : use only for Inline / Single Thread / Process Bound cases
				string reqpacket;
				// Works like the overload above but appends to and reports through this class's
				// own fields, and traces any exception before returning false.
				bool retval = false;

				try
				{
					VFI_XmlRespData += strData;

					reqpacket = MsgType.CVFI_Imd_RptFile + Convert.ToString(MessageFs) + "00" + Convert.ToString(MessageFs);
					if (!SendReqPkt(ref Serial_port, reqpacket, false))
					{
						VFI_RespCode = "Z7";
						VFI_RespMess = "Send Error";
						Trace("VFI_ImdRpt Exchange pos error.", VFI_TID);
						return retval;
					}

					return true;
				}
				catch (Exception ex)
				{
					Trace("ImdRpt error:" + ex.Message, VFI_TID);
				}

				return retval;
			}
		}

		#endregion

	}//end namespace
