/*
 * Command-line front end to DocSigner: the first argument picks signing or verification, the
 * second names the signature file and the remaining ones are the files it covers. One DocSigner
 * does the work, and its boolean result is printed, followed by the status text after a
 * verification.
 */
using System;
using System.Linq;

namespace NortaVan.Cryptography.Example
{
    /// <summary>
    /// Przykład programu wywołującego bibliotekę: podpisuje pliki albo weryfikuje ich podpis.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Mode, signature file and at least one data file are required; anything else prints
            // the usage line and exits without touching files.
            if (args.Length < 3 || (args[0] != "sign" && args[0] != "verify"))
            {
                Console.WriteLine("Użycie: NortaVan.Cryptography.Example.exe sign|verify PLIK_PODPISU PLIK...");
                return;
            }
            string[] files = args.Skip(2).ToArray();
            DocSigner signer = new DocSigner();
            if (args[0] == "sign")
            {
                Console.WriteLine("Podpis utworzony: {0}", signer.SignDetachedResources(files, args[1]));
            }
            else
            {
                Console.WriteLine("Podpis poprawny: {0}", signer.VerifyDetachedSignature(files, args[1]));
                Console.WriteLine(signer.VerificationStatus);
            }
        }
    }
}
