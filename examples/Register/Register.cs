// The register's part of a card sale: create the component, run one sale on the terminal named
// on the command line, print the answer. The terminal's address comes from Settings.xml beside
// LANTEREX.dll (a <Terminal> row: TID, IP, Port).
//
//   mono Register.exe TID AMOUNT [ECR_RECEIPT_NO]
using System;

namespace LANTEREX.Examples
{
    public static class Register
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Register.exe TID AMOUNT [ECR_RECEIPT_NO]");
                return 2;
            }
            string ecr = args.Length > 2 ? args[2] : DateTime.Now.ToString("HHmmss");
            string code = "", mess = "";

            var com = new ComLANTEREX();
            // Transaction type 1 is a sale; no completion amount, no original receipt.
            bool ok = com.VFI_GetAuth("1", args[0], args[1], "0", "", ecr, ref code, ref mess);

            Console.WriteLine("Result:      " + ok);
            Console.WriteLine("RespCode:    " + code);
            Console.WriteLine("RespMess:    " + mess);
            Console.WriteLine("Amount:      " + com.GetSet_VFI_Amount);
            Console.WriteLine("ECR receipt: " + com.GetSet_VFI_ECRRcptNum);
            Console.WriteLine("Card:        " + com.GetSet_VFI_CardNum);
            Console.WriteLine("Approval:    " + com.GetSet_VFI_ApprovalCode);
            Console.WriteLine("RRN:         " + com.GetSet_VFI_RetRefNo);
            return code == "00" ? 0 : 1;
        }
    }
}
