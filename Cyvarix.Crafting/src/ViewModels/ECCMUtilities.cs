/*
 * Opens library CCM files, which are tar archives holding encrypted, JSON-described content, and
 * turns each failure into a user alert. CreateIECCM builds a tar reader over the stream and gives
 * an ECCMOnTar a set of callbacks that share that one reader. The callbacks validate the first
 * header, read a named entry, decrypt with a key fetched from IMsnCryptKeys through libsodium
 * secretbox, parse JSON and look up dotted key paths. HandleOpenECCM calls CreateIECCM, passes the
 * result to the crafting document, then records the path elements' colors and marks protectable
 * elements as protected.
 */
using CraftingDocumentNS;
using Newtonsoft.Json.Linq;
using quasaBex.App.Shared.Services;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.ViewModels;

internal static class ECCMStrings
{
    internal static string ERROR_MESSAGE_ECCM_TITLE => "Cannot open library CCM file";
    internal static string ERROR_MESSAGE_ECCM_CORRUPTED => "The file is corrupted.";
    internal static string ERROR_MESSAGE_ECCM_WRONG_VERSION => "The file is a newer version.";
    internal static string ERROR_MESSAGE_ECCM_KEYS_MISSING => "Unable to handle protected content. Please ensure you are connected to the internet, that you have the correct subscription level and try again.";
}

 class ECCMUtilities
{
    internal readonly IPageDialogService _pageDialogService;
    internal readonly II18n _i18n;
    internal readonly ILibSodium _libSodium;
    internal readonly IMsnCryptKeys _msnCryptKeys;
    internal readonly ICraftingLastUsedColors _lastUsedColors;

    public ECCMUtilities(IPageDialogService pageDialogService, II18n i18n,
        ILibSodium libSodium, IMsnCryptKeys msnCryptKeys,
        ICraftingLastUsedColors lastUsedColors)
    {
        _pageDialogService = pageDialogService;
        _i18n = i18n;
        _libSodium = libSodium;
        _msnCryptKeys = msnCryptKeys;
        _lastUsedColors = lastUsedColors;
    }

    /// <summary>
    /// Every overload ends here, showing one alert with the fixed title and a localized OK button.
    /// </summary>
    internal async Task HandleEccmError(string message) => await _pageDialogService.DisplayAlertAsync(ECCMStrings.ERROR_MESSAGE_ECCM_TITLE, message, _i18n.GetString2(LanguageKeys.ok_button, "OK"));
    /// <summary>
    /// The MTAR and bool overloads ignore their argument and always report the file as corrupted.
    /// </summary>
    internal async Task HandleEccmError(MTAR tar) => await HandleEccmError(ECCMStrings.ERROR_MESSAGE_ECCM_CORRUPTED);
    internal async Task HandleEccmError(bool libSodium) => await HandleEccmError(ECCMStrings.ERROR_MESSAGE_ECCM_CORRUPTED);
    internal async Task HandleEccmError(ECCMError error)
    {
        switch (error)
        {
            case ECCMError.wrongEccmVersion: await HandleEccmError(ECCMStrings.ERROR_MESSAGE_ECCM_WRONG_VERSION); break;
            case ECCMError.fileIsCorrupted: await HandleEccmError(ECCMStrings.ERROR_MESSAGE_ECCM_CORRUPTED); break;
            case ECCMError.keyNotAvailable: await HandleEccmError(ECCMStrings.ERROR_MESSAGE_ECCM_KEYS_MISSING); break;
            default: await HandleEccmError("???"); break;
        }

    }

    public static DrawingFileDetection.ITarValidator CreateTarValidator()
    {
        return new TarValidator();
    }

    private class TarValidator : DrawingFileDetection.ITarValidator
    {
        /// <summary>
        /// Saves the caller's position, reads from the start, and restores the position in finally,
        /// so the stream is left where it was whatever the outcome. Only a successful read of the
        /// first tar header counts as tar format.
        /// </summary>
        bool DrawingFileDetection.ITarValidator.IsTarFormat(Stream? stream)
        {
            var streamPositionBefore = stream?.Position;
            try
            {
                stream!.Seek(0, SeekOrigin.Begin);
                (var readTar, var error) = TarHelpers.MakeTarReaderOnStream(stream, false);
                if (error is not null)
                    return false;
                return readTar.mtar_read_header(out _) == MTAR.MTAR_ESUCCESS;
            }
            finally
            {
                if (streamPositionBefore is not null && stream is not null)
                    stream.Seek(streamPositionBefore.Value, SeekOrigin.Begin);
            }
        }
    }

    public enum HandleOpenECCMResult { failedWithErrorMessage, ok }
    /// <summary>
    /// Returns ok only when the document opened without error; every failure path shows its alert
    /// before returning failedWithErrorMessage. Any exception inside the try falls through to the
    /// generic corrupted-file alert.
    /// </summary>
    public async Task<HandleOpenECCMResult> HandleOpenECCM(Stream strm, string filename, ICraftingDocument craftingDocument)
    {
        try
        {
            var (ccmView, tarErrorView, isLibSodiumError) = CreateIECCM(strm);

            // CreateIECCM sets at most one of its two failure outcomes, so checking tarErrorView
            // first never hides a libsodium failure.
            if (tarErrorView is not null)
            {
                await HandleEccmError(tarErrorView.Value);
                return HandleOpenECCMResult.failedWithErrorMessage;
            }

            if (isLibSodiumError)
            {
                await HandleEccmError(isLibSodiumError);
                return HandleOpenECCMResult.failedWithErrorMessage;
            }

            // ccmView is non-null here because both failure outcomes have already returned above.
            var error = await craftingDocument.OpenECCM(strm, ccmView!);
            if (error != ECCMError.ok)
            {
                await HandleEccmError(error);
                return HandleOpenECCMResult.failedWithErrorMessage;
            }

            // Each path element's material color is added to the last-used colors as an r, g, b
            // tuple.
            foreach (var pathElem in craftingDocument.Elements.Where(x => x is ICraftingDocumentPathElement).Select(x => x as ICraftingDocumentPathElement))
            {
                _lastUsedColors.AddColor((pathElem.MaterialColor.r, pathElem.MaterialColor.g, pathElem.MaterialColor.b));
            }

            foreach (var protectableElem in craftingDocument.Elements.Where(x => x is ICraftingElementProtectable).Select(x => x as ICraftingElementProtectable))
            {
                protectableElem.IsProtected = true;
            }

            return HandleOpenECCMResult.ok;
        }
        catch (Exception)
        {
        }

        await HandleEccmError(ECCMError.fileIsCorrupted);
        return HandleOpenECCMResult.failedWithErrorMessage;
    }

    /// <summary>
    /// Returns exactly one of three results: libsodium unavailable as (null, null, true), tar
    /// reader creation failed as (null, error, false), or a reader-backed IECCM as (ccm, null,
    /// false). The callbacks all capture mtar, so each call moves the read position that the next
    /// one starts from.
    /// </summary>
    public (IECCM? ccm, MTAR? tarError, bool isLibSodiumError) CreateIECCM(Stream stream)
    {
        if (_libSodium == null || !_libSodium.IsImplemented)
            return (null, null, true);

        (var mtarVar, var error) = 
            TarHelpers.MakeTarReaderOnStream(stream, false);
        if (error is not null)
        {
            return (null, error, false);
        }
        mtar_t mtar = mtarVar;

        return (new ECCMOnTar(
            arg =>
            {
                // Rewinds first so the validation always inspects the first header, whatever
                // earlier callbacks have read.
                if (mtar.mtar_rewind() != MTAR.MTAR_ESUCCESS)
                {
                    return ECCMError.fileIsCorrupted;
                }
                if (mtar.mtar_read_header(out _) != MTAR.MTAR_ESUCCESS)
                {
                    return ECCMError.fileIsCorrupted;
                }
                return ECCMError.ok;
            },
            name =>
            {
                if (mtar.mtar_find(name, out var header) != MTAR.MTAR_ESUCCESS)
                {
                    return (null, ECCMError.fileIsCorrupted);
                }
                if (mtar.mtar_read_data(out var ccmFileBytes, header.size) != MTAR.MTAR_ESUCCESS)
                {
                    return (null, ECCMError.fileIsCorrupted);
                }
                return (ccmFileBytes, ECCMError.ok);
            },
            async (bytez, keyId) =>
            {
                // A missing key, or a result carrying an error, maps to keyNotAvailable, which
                // shows the subscription and connectivity message.
                var keyResult = await _msnCryptKeys.GetOrRetrieveDecryptKey(keyId, true);
                if (keyResult is null || keyResult.Error.HasValue)
                {
                    return (null, ECCMError.keyNotAvailable);
                }


                var NONCE_BYTES = LibSodiumConfig_1_0_17.crypto_secretbox_NONCEBYTES;
                try
                {
                    var k = Convert.FromBase64String(keyResult.KeyPasswordBase64);
                    // The blob is a nonce followed by ciphertext. With libsodium's 24-byte
                    // secretbox nonce, a 100-byte blob gives 24 nonce bytes and 76 ciphertext
                    // bytes, decrypted with the base64-decoded key.
                    var n = bytez.Take(NONCE_BYTES).ToArray();
                    if (_libSodium!.CryptoSecretboxDecrypt(out var m, bytez.Skip(NONCE_BYTES).ToArray(), n, k))
                    {
                        return (m.Item1, ECCMError.ok);
                    }

                }
                catch
                {
                }

                // A failed decryption, bad base64 or any exception thrown while decrypting all end
                // as fileIsCorrupted.
                return (null, ECCMError.fileIsCorrupted);
            },
            DecodeJson,
            JsonLookup
            ), null, false);

        // Returns a JObject for valid UTF-8 JSON objects and null for anything that fails to parse
        // as one.
        object? DecodeJson(byte[] jsonBytes)
        {
            try
            {
                return Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(jsonBytes));

            }
            catch
            {
                return null;
            }
        }
        // Example: the key path "meta.version" splits into ["meta", "version"], so Recurse
        // descends into the meta object and reads version from it. Input that is not a JObject
        // gives null.
        object? JsonLookup(object? jsonDecoded, string keyPath)
        {
            if (jsonDecoded is JObject jsonObj)
            {
                return Recurse(keyPath.Split('.'), jsonObj);
            }
            return null;
        }
        object? Recurse(string[] parts, JObject? jobject)
        {
            if (jobject == null)
                return null;
            // At the last segment only Boolean, Float and String tokens are converted; other token
            // types, integers included, give null. An intermediate segment that is not an object
            // passes null down, which returns null at the next level.
            if (parts.Count() == 1)
            {
                var v = jobject[parts[0]];
                return v.Type switch
                {
                    Newtonsoft.Json.Linq.JTokenType.Boolean => v.ToObject<bool>(),
                    Newtonsoft.Json.Linq.JTokenType.Float => v.ToObject<float>(),
                    Newtonsoft.Json.Linq.JTokenType.String => v.ToObject<string>(),
                    _ => null,
                };
            }
            else
            {
                return Recurse(parts.Skip(1).ToArray(), jobject[parts[0]] as JObject);
            }
        }

    }

}
