/*
 * An exception that carries either an optional cause tag, such as newerVersion, or a wrapped inner
 * exception. The second constructor leaves Cause null.
 */
using System;

namespace CraftingDocumentNS
{
	public class CraftingDocumentOpenSaveException : Exception
	{
		public enum ECause
		{
			newerVersion,
		}
		public ECause?			Cause {get; set;}
		
		public CraftingDocumentOpenSaveException(string message, ECause? cause = null) : base(message)
		{
			Cause	=	cause;
		}

		public CraftingDocumentOpenSaveException(string message, Exception innerException) : base(message, innerException)
		{

		}
	}
}
