/*
 * Guesses a stream's vector format. An optional tar check marks it as eccm. Otherwise the first
 * 1000 bytes are searched for "<ccm" and "<svg", and whichever occurs first wins, with an XML
 * parse as the last resort. The stream is rewound to its start on every exit, so it must be
 * seekable.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace CraftingDocumentNS
{
	public class DrawingFileDetection
	{
		private static int	IndexOf(byte[] haystack, byte[] needle)
		{
		    var max = haystack.Length;

		    for (var i = 0; i < max; i++)
		    {
		        var j = 0;

		        for (; j < needle.Length && i+j < max; j++)
		        {
		            if (haystack[i + j] != needle[j])
		            {
		                break;
					}	        
				}

		        if (j == needle.Length)
		        {
		            return i;
		        }
	        }

	        // int.MaxValue means not found. A missing tag therefore loses the comparison against a
	        // found one, and two missing tags compare equal, which sends detection on to the XML
	        // parse.
	        return int.MaxValue;
	    }

		public interface ITarValidator
		{
			bool	IsTarFormat(Stream stream);
		}	
		
		public static EVectorFormat				DetectVectorFormat(Stream stream, ITarValidator tarValidatorOrNull)
		{
			try
			{
				if ( tarValidatorOrNull != null )
				{
					try
					{
						stream?.Seek(0, SeekOrigin.Begin);
						if ( tarValidatorOrNull.IsTarFormat(stream) )
						{
							return EVectorFormat.eccm;
						}
					}
					finally
					{
						stream?.Seek(0, SeekOrigin.Begin);
					}
				}

				var	encoding		=	Encoding.ASCII;
				var	bytesStart		=	new byte[1000];

				stream.Read(bytesStart, 0, 1000);
				stream.Seek(0, SeekOrigin.Begin);

				var	idxCcm			=	IndexOf(bytesStart, encoding.GetBytes("<ccm"));
				var	idxSvg			=	IndexOf(bytesStart, encoding.GetBytes("<svg"));

				if ( idxCcm < idxSvg )
				{
					return EVectorFormat.ccm;
				}
				else if ( idxSvg < idxCcm )
				{
					return EVectorFormat.svg;
				}
				else
				{
					// This is reached only when neither tag occurs in the first 1000 bytes. The
					// first content element must be svg; otherwise ReadStartElement throws, and
					// the result falls through to none.
					try
					{
						var xmlReader	=	XmlReader.Create(stream);
						if ( xmlReader.Read() )
						{
							xmlReader.ReadStartElement("svg");
							return EVectorFormat.svg;
						}
						else
						{
							return EVectorFormat.none;
						}
					}
					catch (XmlException)
					{
						//	probably not an XML file
					}
					catch (Exception)
					{
					}
				}
			}
			finally
			{
				stream.Seek(0, SeekOrigin.Begin);
			}

			return EVectorFormat.none;
		}
	}

}
