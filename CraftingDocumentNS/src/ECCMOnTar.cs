/*
 * Implements IECCM by delegating each operation to functions supplied at construction, so tar
 * access, decryption and JSON handling are provided by the caller. Named entries are read through
 * the getNamedFile function: content.enc yields the encrypted payload. metadata.json must decode
 * and pass checks for content type ccm and drm-version v1.0 before its encryption key id is
 * returned. The init, file, decrypt and decode functions are invoked with the null-forgiving
 * operator, so each must be non-null for the methods that use it. A null jsonLookup instead makes
 * key-id extraction report fileIsCorrupted.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Text.Json;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;

namespace CraftingDocumentNS
{
	public class ECCMOnTar	:	IECCM
	{
	    private readonly Func<Stream, ECCMError>?								_initStream;
	    private readonly Func<string, (byte [] , ECCMError)>?					_getNamedFile;
	    private readonly Func<byte [], string, Task<(byte[], ECCMError)>>?		_decryptBytes;
	    private readonly Func<byte [], object?>?								_decodeJson;
	    private readonly Func<object, string, object?>?						_jsonLookup;
	
	    public ECCMOnTar(Func<Stream, ECCMError>? initStream, Func<string, (byte [] , ECCMError)>? getNamedFile, Func<byte[] , string, Task<(byte[], ECCMError)>>? decryptBytes, Func<byte[], object?>? decodeJson, Func<object, string, object?>? jsonLookup)
	    {
	        _initStream		=	initStream;
	        _getNamedFile	=	getNamedFile;
	        _decryptBytes	=	decryptBytes;
	        _decodeJson		=	decodeJson;
	        _jsonLookup		=	jsonLookup;
	    }
	
	    Task<(byte[], ECCMError)>	IECCM.DecryptBytes(byte [] encryptedBytes, string keyId)
	    {
	        return _decryptBytes!(encryptedBytes, keyId);
	    }
	
	    (byte[], ECCMError)	IECCM.ExtractEncryptedBytes()
	    {
	        return _getNamedFile!("content.enc");
	    }
	
	    (string?, ECCMError) IECCM.ExtractEncryptionKeyId()
	    {
	        var	(metadataBytes, error)	=	_getNamedFile!("metadata.json");
	
	        if ( error != ECCMError.ok )
	        {
	            return (null, error);
	        }
	
	        var metadataObj	=	_decodeJson!(metadataBytes);
	        if ( metadataObj == null )
	        {
	            return (null, ECCMError.fileIsCorrupted);
	        }

	        // The looked-up object must be equal to the string "ccm" through its own Equals. A
	        // missing key, a null lookup or a value of another type all count as corrupted.
	        if ( _jsonLookup?.Invoke(metadataObj, "content.type")?.Equals("ccm") != true )
	        {
	            return (null, ECCMError.fileIsCorrupted);
	        }

	        if ( _jsonLookup?.Invoke(metadataObj, "drm-version")?.Equals("v1.0") != true )
	        {
	            return (null, ECCMError.wrongEccmVersion);
	        }

	        var keyId		=	_jsonLookup?.Invoke(metadataObj, "encryption.key-id") as string;
			if ( keyId != null )
			{
				return (keyId, ECCMError.ok);
			}
			else
			{
				return (null, ECCMError.fileIsCorrupted);
			}
	    }

	    ECCMError IECCM.InitializeFromStream(Stream stream)
		{
	        return _initStream!(stream);
	    }
	}

}
