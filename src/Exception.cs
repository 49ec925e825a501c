/*
 * Declares two internal exception types; each constructor only passes its message to the base
 * Exception.
 */
using System;

namespace com.bridenia.iAG.IO.ExposureControlEosUsb
{
	internal class CameraNotFoundException : Exception
	{
		public CameraNotFoundException(string message) : base(message) {}
	}

	internal class EdSdkException : Exception
	{
		public EdSdkException(string message) : base(message) {}
	}
}
