// Stand-in for the WinTrust wrapper (WinVerifyTrust in wintrust.dll), which this machine lacks.
// It verifies a file's embedded Authenticode signature for real with Mono's Authenticode reader:
// the signature must be intact, the file hash must match the signed hash, and the signer's chain
// must end in a root of the trusted certificate store (Mono: ~/.config/.mono/certs/Trust).
using Mono.Security.Authenticode;

namespace Security.WinTrust
{
    public static class WinTrust
    {
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            var deformatter = new AuthenticodeDeformatter(fileName);
            // IsTrusted covers the chain; Reason stays non-zero when the file hash does not match.
            bool trusted = deformatter.IsTrusted();
            return trusted && deformatter.Reason == 0;
        }
    }
}
