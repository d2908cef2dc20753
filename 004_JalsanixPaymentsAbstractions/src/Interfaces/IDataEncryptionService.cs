/*
 * Declares a paired string encryption and decryption contract, text in and text out.
 */
namespace Jalsanix.Payments.Abstractions.Interfaces;

public interface IDataEncryptionService
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}
