/*
 * Enum that selects the encrypt or decrypt direction; Encrypt is zero.
 */
namespace Ionic.Zip
{
    internal enum CryptoMode {
        Encrypt,
        Decrypt
    }
}
