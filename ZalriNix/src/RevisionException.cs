/*
 * An exception that carries a RevisionExceptionType code alongside its message; the constructor
 * stores the code and passes the message to Exception unchanged. GetDefaultMessage maps a code to
 * fixed text.
 */
using System;

namespace ZalriNix
{
	class RevisionException : Exception
	{
		public enum RevisionExceptionType
		{
			Unknown,
			InitializationFailed,
			InvalidPath,
			InvalidFilename,
			FilenameExceeds260,
			CollidingWatch,
		}
		private RevisionExceptionType mType;
		public RevisionExceptionType Type
		{
			get { return mType; }
		}

		public RevisionException( RevisionExceptionType type, string message )
			: base(message)
		{
			mType = type;
		}

		string GetDefaultMessage( RevisionExceptionType type )
		{
			string message = "";
			// CollidingWatch, or any unlisted value, matches no case and returns the empty string.
			switch( type )
			{
				case( RevisionExceptionType.Unknown ):
					message = "An unknown exception occurred.";
					break;
				case( RevisionExceptionType.InitializationFailed ):
					message = "The inititalization failed.";
					break;
				case( RevisionExceptionType.InvalidPath ):
					message = "Specified path was found to be invalid.";
					break;
				case( RevisionExceptionType.InvalidFilename ):
					message = "The specified filename was found to be invalid.";
					break;
				case( RevisionExceptionType.FilenameExceeds260 ):
					message = "Filename exceeds the windows 260 character length limit.";
					break;
			}
			return message;
		}

	}
}
