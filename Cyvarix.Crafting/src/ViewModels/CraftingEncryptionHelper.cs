/*
 * Wraps libsodium's secretbox to encrypt and decrypt byte payloads as base64 text, and fetches
 * keys from the key service. Encrypt and Decrypt are the entry points, and both delegate to
 * CreateSecretBox and OpenSecretBox. Every method returns null, default or empty results when
 * libsodium is not implemented on the platform. The key getters block the calling thread until the
 * asynchronous key lookup completes.
 */
using CraftingDocumentNS;
using Cyvarix.Crafting.Services;
using System.Security.Cryptography;
using System;

namespace Cyvarix.Crafting.ViewModels;

internal class CraftingEncryptionHelper : CraftingDocumentNS.ICraftingEncryptionHelper
{
    private readonly ILibSodium _libSodium;
    private readonly IMsnCryptKeys _msnCryptKeys;

    public CraftingEncryptionHelper(ILibSodium libSodium, IMsnCryptKeys msnCryptKeys)
    {
        this._libSodium = libSodium;
        this._msnCryptKeys = msnCryptKeys;
    }

    /// <summary>
    /// Secretbox ciphertext is the message length plus this MAC length.
    /// </summary>
    static int MACBYTES => LibSodiumConfig_1_0_17.crypto_secretbox_MACBYTES;

    public byte[]? OpenSecretBox(string cipherText, string vectorBase64, string keyBase64)
    {
        if (!_libSodium.IsImplemented) return null;

        byte[] encryptedMessage = Convert.FromBase64String(cipherText);
        // The output buffer drops the MAC. A 100-byte ciphertext with libsodium's 16-byte MAC
        // opens to 84 bytes.
        byte[] decrypted = new byte[encryptedMessage.Length - MACBYTES];
        // A nonzero result means authentication failed, such as from a wrong key, a wrong nonce or
        // altered data, so no plaintext is returned.
        if (_libSodium.crypto_secretbox_open_easy(decrypted, encryptedMessage, (ulong)encryptedMessage.Length, Convert.FromBase64String(vectorBase64), Convert.FromBase64String(keyBase64)) != 0)
        {
            return null;
        }

        return decrypted;
    }

    public (string? cipherText, string? vectorBase64) CreateSecretBox(byte[] message, string keyBase64)
    {
        if (!_libSodium.IsImplemented) return (default, default);

        // A fresh 24-byte nonce is drawn per call, matching the secretbox nonce size. It is
        // returned as the vector because OpenSecretBox needs the same nonce.
        var nonce = _libSodium.GetRandomBytes(24);
        var encryptedMessage = new byte[message.Length + MACBYTES];
        if (_libSodium.crypto_secretbox_easy(encryptedMessage, message, (ulong)message.Length, nonce, Convert.FromBase64String(keyBase64)) != 0)
        {
            return (default, default);
        }

        return (Convert.ToBase64String(encryptedMessage), Convert.ToBase64String(nonce));
    }

    public byte[]? Decrypt(string cipherText, string? vectorBase64, string keyBase64)
    {
        if (!_libSodium.IsImplemented) return default;

        // With no vector there is no nonce to open with, so the result is null without attempting
        // decryption.
        return string.IsNullOrEmpty(vectorBase64) ? null : OpenSecretBox(cipherText, vectorBase64, keyBase64);
    }

    public (string? cipherText, string? vectorBase64) Encrypt(byte[] plainText, string keyBase64)
    {
        if (!_libSodium.IsImplemented) return (null, null);

        return CreateSecretBox(plainText, keyBase64);
    }

    public (string, string) GetEncryptionKey()
    {
        // The call waits on .Result, so it blocks until the key service answers. Any reported
        // error turns into a pair of empty strings.
        var task = Task.Run(async () =>
        {
            return await _msnCryptKeys.GetOrRetrieveEncryptKey(true);
        });

        if (task.Result.Error != null)
        {
            return (string.Empty, string.Empty);
        }

        return (task.Result.KeyId, task.Result.KeyPasswordBase64);
    }

    public string GetDecryptionKey(string keyId)
    {
        var task = Task.Run(async () =>
        {
            var result = await _msnCryptKeys.GetOrRetrieveDecryptKey(keyId, true);
            // A null or empty key is normalised to an empty string.
            return string.IsNullOrEmpty(result.KeyPasswordBase64)
                ? string.Empty
                : result.KeyPasswordBase64;
        });

        return task.Result;
    }
}
