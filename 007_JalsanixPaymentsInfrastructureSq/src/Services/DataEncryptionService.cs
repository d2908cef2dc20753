/*
 * Encrypts and decrypts strings with AES-256, using a master key read from the newest active row
 * of pay.EncryptionConfig. Encrypt and Decrypt both call EnsureKeysLoaded first, which loads the
 * key once under a lock and shares it across all callers. Encrypt outputs Base64 of a fresh IV
 * followed by the ciphertext. Decrypt splits that layout apart and returns its input unchanged
 * whenever it cannot decrypt it.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Jalsanix.Payments.Abstractions.Interfaces;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Services;

public class DataEncryptionService : IDataEncryptionService
{
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Stays null until the first successful load, and also serves as the loaded flag checked in
    /// EnsureKeysLoaded.
    /// </summary>
    private byte[]? _masterKey;
    private byte[]? _masterIv;
    private readonly object _lock = new();

    public DataEncryptionService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    private void EnsureKeysLoaded()
    {
        if (_masterKey != null) return;

        lock (_lock)
        {
            // Checked again inside the lock so that threads queued behind the first loader return
            // without querying the database a second time.
            if (_masterKey != null) return;

            // The connection settings are read when the keys are first needed: the configurator writes them after start-up.
            var dbName = _configuration["PaymentsDbName"] ?? "BDPayments_Pdv";
            // Prefers ConnectionStrings:Payments, then MSSqlConnection. The catalog is always
            // replaced by PaymentsDbName or the default name.
            var builder = new SqlConnectionStringBuilder(_configuration["ConnectionStrings:Payments"] ?? _configuration["ConnectionStrings:MSSqlConnection"]);
            builder.InitialCatalog = dbName;
            using var conn = new SqlConnection(builder.ConnectionString);
            conn.Open();
            using var cmd = new SqlCommand("SELECT TOP 1 MasterKey, MasterIv FROM pay.EncryptionConfig WHERE IsActive = 1 ORDER BY CreatedAtUtc DESC", conn);
            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                _masterKey = (byte[])reader["MasterKey"];
                _masterIv = (byte[])reader["MasterIv"];
            }
            else
            {
                // Nothing is cached on this path, so the next Encrypt or Decrypt call queries the
                // database again.
                throw new InvalidOperationException("Master encryption keys not found in database. Please ensure DB initialization has run.");
            }
        }
    }

    public string Encrypt(string plainText)
    {
        if (string.IsNullOrEmpty(plainText)) return plainText;
        
        try
        {
            EnsureKeysLoaded();
            using Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Key = _masterKey!;
            
            // A new IV is generated for each encryption and prepended to the output.
            aes.GenerateIV();
            byte[] iv = aes.IV;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, iv);

            using MemoryStream ms = new();
            // Write IV first
            ms.Write(iv, 0, iv.Length);
            
            using CryptoStream cs = new(ms, encryptor, CryptoStreamMode.Write);
            // Disposing the writer disposes the CryptoStream, which writes the final padded block
            // before ms.ToArray runs. For "hello" that gives a 16-byte IV plus one 16-byte block,
            // which is 44 Base64 characters.
            using (StreamWriter sw = new(cs))
            {
                sw.Write(plainText);
            }

            return Convert.ToBase64String(ms.ToArray());
        }
        catch (Exception)
        {
            // Encryption failures are propagated to the caller
            throw;
        }
    }

    public string Decrypt(string cipherText)
    {
        if (string.IsNullOrEmpty(cipherText)) return cipherText;

        try
        {
            EnsureKeysLoaded();
            // Input that is not Base64 throws here and falls to the catch, which returns it
            // unchanged.
            byte[] combinedData = Convert.FromBase64String(cipherText);

            using Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Key = _masterKey!;

            // Separate IV (first 16 bytes for AES)
            byte[] iv = new byte[aes.BlockSize / 8];
            // Input shorter than one block (16 bytes) cannot hold an IV, so it is passed through
            // as is.
            if (combinedData.Length < iv.Length) return cipherText; // Not a valid encrypted block

            Array.Copy(combinedData, 0, iv, 0, iv.Length);
            aes.IV = iv;

            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using MemoryStream ms = new(combinedData, iv.Length, combinedData.Length - iv.Length);
            using CryptoStream cs = new(ms, decryptor, CryptoStreamMode.Read);
            using StreamReader sr = new(cs);
            // A wrong key or damaged data typically fails the padding check during this read and
            // ends in the catch.
            return sr.ReadToEnd();
        }
        catch (Exception)
        {
            // If decryption fails, it might be plain text (legacy data)
            return cipherText;
        }
    }
}
